/*
 * Keeps a table from data source name to a provider wrapper built from the database configuration,
 * with one process-wide instance or, in thread-local mode, one per thread. Each instance is filled
 * by Init from DatabaseConfig.Instance and registered with the refresh container, whose refresh
 * runs DoRefresh to clear and refill the table under the instance lock. The static GetDbProvider
 * and DataSourceNames go through Instance, so in thread-local mode they see the calling thread's
 * copy.
 */
namespace VALRELIO.Runtime.Core.Databases
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using VALRELIO.Runtime.Common;
    using VALRELIO.Runtime.Common.Logging;
    using Spring.Collections;
    using Spring.Data.Common;

    /// <summary>
    /// 数据源工厂
    /// </summary>
    public class VALRELIODbProviderFactory : RefreshableObject
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<VALRELIODbProviderFactory>();

        /// <summary>
        /// 默认数据源名字
        /// </summary>
        public const string DefaultDatabaseName = "default";

        //存储实例的变量
        private readonly Hashtable dbProviders;

        // 静态初始化器
        private static VALRELIODbProviderFactory _instance = new VALRELIODbProviderFactory();

        /// <summary>
        /// Runs after the field initializer has created _instance, so the shared instance is filled
        /// and registered before any member of the type is first used.
        /// </summary>
        static VALRELIODbProviderFactory()
        {
            _instance.Init();
            RefreshableObjectContainer.Instance.Add(_instance);
        }

        /// <summary>
        /// 获取数据源工厂的实例
        /// </summary>
        public static VALRELIODbProviderFactory Instance
        {
            get
            {
                if (RuntimeResolver.ThreadLocalMode)
                {
                    // The key is fixed for the type, so each thread's storage holds at most one
                    // factory under it.
                    string threadKey = typeof(VALRELIODbProviderFactory).FullName + "._threadStaticInstance";

                    Hashtable threadLocalStore = RuntimeResolver.ThreadLocalStorage;
                    VALRELIODbProviderFactory threadLocalInstance = null;
                    if (threadLocalStore[threadKey] != null)
                    {
                        threadLocalInstance = (VALRELIODbProviderFactory)threadLocalStore[threadKey];
                    }
                    else
                    {
                        // First access on a thread builds, fills and registers a separate
                        // instance, which is added to the refresh container like the shared one so
                        // that refreshes reach it too.
                        threadLocalInstance = new VALRELIODbProviderFactory();
                        threadLocalInstance.Init();
                        RefreshableObjectContainer.Instance.Add(threadLocalInstance);
                        threadLocalStore[threadKey] = threadLocalInstance;
                    }
                    return threadLocalInstance;
                }
                return _instance;
            }
            internal set
            {
                // Writes to the same slot the getter reads: the thread's storage entry in
                // thread-local mode, the shared field otherwise. The replacement is neither
                // initialized nor registered here.
                if (RuntimeResolver.ThreadLocalMode)
                {
                    string threadKey = typeof(VALRELIODbProviderFactory).FullName + "._threadStaticInstance";
                    Hashtable threadLocalStore = RuntimeResolver.ThreadLocalStorage;
                    threadLocalStore[threadKey] = value;
                }
                else
                {
                    _instance = value;
                }
            }
        }

        /// <summary>
        /// 构造带连接字符串和数据库名称的DbProviderFactory
        /// </summary>
        /// <returns>反射创建的对象</returns>
        public static IGTPDbProvider GetDbProvider(string dsName)
        {
            return Instance.GetVALRELIODbProvider(dsName);
        }

        /// <summary>
        /// 构造带连接字符串和数据库名称的DbProviderFactory
        /// </summary>
        /// <returns>反射创建的对象</returns>
        public IGTPDbProvider GetVALRELIODbProvider(string dsName)
        {
            IGTPDbProvider provider = null;
            // The lock of Init, so a lookup waits for a refresh to finish refilling the table.
            lock (this)
            {
                if (dbProviders.ContainsKey(dsName))
                {
                    provider = (IGTPDbProvider)dbProviders[dsName];
                }
            }
            // An unknown name, including one dropped because its provider could not be created, is
            // logged and returned as null rather than thrown. A null name makes ContainsKey throw.
            if (provider == null)
            {
                logger.WriteSystemLog(LogLevel.Error, string.Format("未找到名称为[{0}]的dataSource配置信息!", dsName));
            }

            return provider;
        }

        /// <summary>
        /// Gets 所有数据源的名称
        /// </summary>
        public static string[] DataSourceNames
        {
            get { return Instance.InternalDataSourceNames; }
        }

        private string[] InternalDataSourceNames
        {
            get
            {
                // Returns a copy of the keys in the hashtable's own enumeration order, which is
                // unspecified.
                var names = new string[Instance.dbProviders.Count];
                Instance.dbProviders.Keys.CopyTo(names, 0);
                return names;
            }
        }

        /// <summary>
        /// 初始化一个data provider factory
        /// 私有的构造函数，让外部的程序不能产生该类的实例
        /// </summary>
        private VALRELIODbProviderFactory()
        {
            dbProviders = new Hashtable();
        }

        #region Private methods

        private void Init()
        {
            Init(DatabaseConfig.Instance);
        }

        /// <summary>
        /// 利用configfactory中的databaseconfig对象来初始化工厂类对象
        /// </summary>
        /// <param name="dc">数据库配置类对象</param>
        private void Init(DatabaseConfig dc)
        {
            lock (this)
            {
                // The table is emptied first, so data sources removed from configuration disappear
                // on refresh.
                dbProviders.Clear();

                foreach (DbProviderConfig provider in dc.Providers)
                {
                    IGTPDbProvider valrelioDbProvider = CreateDbProvider(provider);
                    // Configurations whose provider cannot be resolved are skipped. A repeated
                    // data source name makes Hashtable.Add throw, leaving only the entries added
                    // before it.
                    if (valrelioDbProvider != null)
                    {
                        dbProviders.Add(provider.DataSourceName, valrelioDbProvider);
                    }
                }
            }
        }

        private IGTPDbProvider CreateDbProvider(DbProviderConfig cfg)
        {
            // Resolves the provider by its configured name through Spring's DbProviderFactory. A
            // null result is logged and returned as null, so Init skips that entry.
            IDbProvider dbProvider = DbProviderFactory.GetDbProvider(cfg.ProviderName);
            if (dbProvider == null)
            {
                logger.WriteSystemLog(LogLevel.Error, string.Format("未找到{0}对应的DbProvider", cfg.DataSourceName));
                return null;
            }

            var connstr = new System.Text.StringBuilder(100);
            var nvColl = cfg.Values;
            // Keys are sorted so the same settings give the same string. For example, Values {
            // Server = s1, Database = d1 } become "Database=d1;Server=s1". Values are appended as
            // given, with no quoting.
            var sortedKeys = new SortedSet(nvColl.Keys);
            foreach (string k in sortedKeys)
            {
                if (connstr.Length > 0)
                    connstr.Append(";");

                connstr.Append(k).Append("=").Append(nvColl[k]);
            }
            dbProvider.ConnectionString = connstr.ToString();

            return new VALRELIODbProvider(cfg.DataSourceName, dbProvider, cfg.ProviderName, cfg.DatabaseType);
        }

        #endregion

        #region RefreshableObject Members

        /// <summary>
        /// 做清理工作
        /// </summary>
        protected override void DoClean()
        {
            // Empties the table without reloading, so lookups return null until Init runs again.
            dbProviders.Clear();
        }

        /// <summary>
        /// 做刷新操作
        /// </summary>
        protected override void DoRefresh()
        {
            // Reloads from the current DatabaseConfig.Instance, which picks up configuration
            // changes.
            Init();
        }

        #endregion
    }
}
