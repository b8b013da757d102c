using Spring.Data.Common;

namespace VALRELIO.Runtime.Core.Databases
{
    /// <summary>
    /// 数据库提供者接口
    /// </summary>
    public interface IGTPDbProvider:IDbProvider
    {
        /// <summary>
        /// 数据源名称
        /// </summary>
        string DataSourceName { get; }

        /// <summary>
        ///ProviderName
        /// </summary>
        string ProviderName { get; }

        /// <summary>
        /// 相同provider下细分数据库类型：
        ///     mssql
        ///     mysql
        ///     db2
        ///     db2-v9
        ///     oracle10g
        ///     oracle
        ///     oledb
        /// </summary>
        string DatabaseType { get; }
    }
}
