/*
 * On start, applies the database configuration of the starting runtime's configuration. It
 * refreshes registered refreshable objects, sets transaction defaults when a txTransaction group
 * exists, and loads sequence settings when a sequence element exists. On stop, it cleans every
 * registered refreshable object.
 */
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Core.Transactions;

namespace VALRELIO.Runtime.Core.Databases
{
    /// <summary>
    /// 数据库启动监听器：启动时按配置刷新数据源、事务默认值和序列生成器配置，关闭时清理数据源。
    /// </summary>
    public class DatabaseStartupListener : AbstractRuntimeListener
    {
        private const string TX_TRANSACTION = "txTransaction";

        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<DatabaseStartupListener>();

        public override void OnStart(RuntimeEventArgs e)
        {
            logger.WriteSystemLog(LogLevel.Info, "加载数据库配置: OnStart");
            VALRELIOConfiguration config = e.SysConfig;

            // The factory registers itself in the container on first use; the refresh then reads
            // the current database section.
            VALRELIODbProviderFactory factory = VALRELIODbProviderFactory.Instance;
            RefreshableObjectContainer.Instance.Refresh();

            // Without a txTransaction group, InitTransactionProviders is not called.
            if (config.IsExistSection(TX_TRANSACTION))
            {
                VALRELIOTransactionManager.InitTransactionProviders(config.GetSection<TxTransactionConfigSection>());
            }

            // This comes from the event's configuration object, and so is the same instance that
            // object caches for DatabaseConfig.
            DatabaseConfig databaseConfig = config.GetSection<DatabaseConfig>();
            if (databaseConfig.AppSequence != null)
            {
                // SequenceConfig stays unloaded when the sequence element is absent.
                databaseConfig.SequenceConfig.Load(databaseConfig.AppSequence);
            }
        }

        public override void OnStop(RuntimeEventArgs e)
        {
            // Cleans every object in the container, not only the data source factory.
            RefreshableObjectContainer.Instance.Clean();
        }
    }
}
