/*
 * Holds the sequence generator settings, a pool size and a data source name. The internal
 * constructor sets them to 50 and "valrelio_sequence", Load replaces them from an AppSequence, and
 * both are then exposed read-only.
 */
namespace VALRELIO.Runtime.Core.Databases
{
    using System;
    using VALRELIO.Runtime.Common.Logging;
    using VALRELIO.Runtime.Config;
    using VALRELIO.Runtime.Config.Runtime;

    /// <summary>
    /// 序列生成器配置
    /// </summary>
    public class SequenceConfig
    {
        /// <summary>
        /// 缓存池大小标志
        /// </summary>
        private const string POOL_SIZE_KEY = "poolSize";

        /// <summary>
        /// 数据源名称
        /// </summary>
        private const string DATA_SOURCE_NAME_KEY = "dataSourceName";

        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<SequenceConfig>();

        // Fields

        // 数据源名称
        private string _dataSourceName;

        private int _poolSize;

        /// <summary>
        /// 默认构造函数
        /// </summary>
        internal SequenceConfig()
        {
            this._poolSize = 50;
            this._dataSourceName = "valrelio_sequence";
        }

        /// <summary>
        /// 数据源名称
        /// </summary>
        public string DataSourceName
        {
            get { return this._dataSourceName; }
        }

        /// <summary>
        /// 缓存池大小
        /// </summary>
        public int PoolSize
        {
            get { return this._poolSize; }
        }

        // Methods

        public void Load(AppSequence sequence)
        {
            // Pool size is copied before the name is checked, so a load that throws still keeps
            // the new pool size while the data source name keeps its earlier value.
            this._poolSize = sequence.PoolSize;
            string tmpDataSourceName = sequence.DataSourceName;
            // Null and empty names are both rejected here; a whitespace-only name passes this
            // check.
            if (!String.IsNullOrEmpty(tmpDataSourceName))
            {
                this._dataSourceName = tmpDataSourceName;
            }
            else
            {
                logger.WriteTraceLog(LogLevel.Error, "数据库的序列生成器配置的数据源出错,数据源名称：" + sequence.DataSourceName);
                // The exception carries the whole sequence object and the data source key name as
                // its message arguments.
                throw new VALRELIOConfigurationException(
                    "000035$CONFIG_SEQUENCE_DATASOURCE_NAME_IS_NULL",
                    new object[] { sequence, DATA_SOURCE_NAME_KEY });
            }
        }
    }
}
