/*
 * Runtime listener that, on start and again on every refresh, hands the system section of the
 * supplied configuration to SystemInfo.Instance for reinitialization. A missing system section is
 * replaced by a freshly constructed one and logged as a warning. The log configuration section is
 * only checked for presence.
 */
using System;

using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.Common.Logging;

using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Config.Runtime;

namespace VALRELIO.Runtime.Core
{
    public class SystemStartupListener : AbstractRuntimeListener
    {
        private const string MODULE_SYSTEM = "system";
        private const string MODULE_LOG = "logConfig";

        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger(typeof(SystemStartupListener));

        #region IRuntimeListener 成员

        /// <summary>
        /// onstart
        /// </summary>
        public override void OnStart(RuntimeEventArgs e)
        {
            logger.WriteSystemLog(LogLevel.Info, "加载系统配置: OnStart");
            InitSysConfig(e.SysConfig);
        }

        #region initialize

        private void InitSysConfig(VALRELIOConfiguration config)
        {
            // A null configuration is logged and turned into a configuration exception carrying
            // the code string, which propagates out of OnStart or OnRefresh.
            if (config == null)
            {
                logger.WriteTraceLog(LogLevel.Error, "传入配置对象参数为null");
                throw new VALRELIOConfigurationException("000025$CONFIG_IS_NULL");
            }
            bool isExist = config.IsExistSection(MODULE_SYSTEM);
            SystemConfigSection system = null;
            if (!isExist)
            {
                logger.WriteSystemLog(LogLevel.Warn, String.Format("配置文件中未找到系统配置组:{0}", MODULE_SYSTEM));
                system = new SystemConfigSection();
            }
            else
            {
                system = config.GetSection<SystemConfigSection>();
            }

            // In thread-local mode Instance yields the instance for the current storage, so other
            // storages keep their earlier settings.
            SystemInfo systemInfo = SystemInfo.Instance;
            systemInfo.InitConfig(system);

            bool isLogExist = config.IsExistSection(MODULE_LOG);
            if (!isLogExist)
            {
                logger.WriteSystemLog(LogLevel.Warn, String.Format("配置文件中未找到系统配置组:{0}。不进行任何配置操作。", MODULE_LOG));
            }
        }
        #endregion

        /// <summary>
        /// OnRefresh
        /// </summary>
        public override void OnRefresh(RuntimeEventArgs e)
        {
            logger.WriteSystemLog(LogLevel.Info, "重新加载系统配置: OnRefresh");
            // A refresh repeats the whole initialization, refilling the settings and culture
            // tables as InitConfig does rather than merging into them.
            InitSysConfig(e.SysConfig);
        }

        #endregion
        /// <summary>
        /// AllowParallel
        /// </summary>
        public override bool AllowParallel
        {
            get
            {
                return false;
            }
        }
    }
}
