/*
 * Runs one runtime lifecycle. Start clears and re-registers listeners: first the built-in ones in
 * a fixed order, then those named in the configuration's "listener" section. It then initialises
 * BusinessClassLoader and starts every registered listener through the manager. Stop clears the
 * class loader and stops the listeners, logging any error instead of rethrowing it. Dispose runs
 * Stop once, and Start after Dispose throws ObjectDisposedException.
 */
using System;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Core.Loaders;
using System.Data.SqlClient;

namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// Runtime实例
    /// </summary>
    internal class RuntimeInstance : IRuntimeInstance
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<RuntimeInstance>();

        private const string LISTENER = "listener";
        private const string DEFAULT_CONFIG_DIRECTORY = "config";
        /// <summary>
        /// Owns the registered listeners. By default it is a RuntimeListenerManager bound to this
        /// instance.
        /// </summary>
        private IRuntimeListenerManager _listenerManager = null;
        private bool _isDisposed = false;

        public RuntimeInstance()
            : this(null)
        {
        }

        /// <summary>
        /// A null manager selects the default RuntimeListenerManager; a non-null one is used as
        /// given.
        /// </summary>
        internal RuntimeInstance(IRuntimeListenerManager manager)
        {
            if (manager == null)
            {
                _listenerManager = new RuntimeListenerManager(this);
            }
            else
            {
                _listenerManager = manager;
            }
        }



        #region IRuntimeInstance 成员

        /// <summary>
        /// Listeners must be registered before StartListener runs, and the class loader is
        /// initialised between those two steps. Any exception propagates after the completion trace
        /// is written. Because PrepareRuntimeListener clears first, calling Start again stops the
        /// earlier listeners before registering them anew.
        /// </summary>
        public void Start()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("RuntimeInstance");
            }

            long beginInvokeTime = logger.BeginWriteTraceLog(LogLevel.Info, "Runtime开始启动");

            try
            {

                //初始化监听器
                PrepareRuntimeListener();

                //初始化业务类加载器
                Loaders.BusinessClassLoader.Init();

                //启动所有监听器

                _listenerManager.StartListener();
        

            }
            finally
            {
                logger.EndWriteTraceLog(beginInvokeTime, LogLevel.Info, "Runtime启动完成");
            }
        }




        /// <summary>
        /// Does not check the disposed flag. If BusinessClassLoader.Clear throws, StopListener is
        /// skipped and the exception is only logged.
        /// </summary>
        public void Stop()
        {
            long beginInvokeTime = logger.BeginWriteTraceLog(LogLevel.Info, "Runtime开始关闭");

            try
            {
                //结束执行工作的类加载器
                Loaders.BusinessClassLoader.Clear();


                //停止所有监听器
                _listenerManager.StopListener();
            }
            catch (Exception e)
            {
                logger.WriteTraceLog(LogLevel.Exception, "关闭运行时环境时出错:" + e.Message);
            }

            logger.EndWriteTraceLog(beginInvokeTime, LogLevel.Info, "Runtime关闭完成");

           
        }

        #endregion
        /// <summary>
        /// 初始化Listener
        /// </summary>
        private void PrepareRuntimeListener()
        {
            long beginInvokeTime = logger.BeginWriteTraceLog(LogLevel.Info, "开始注册所有监听器");

            try
            {
                //先退出所有监听器，清空监听器
                _listenerManager.ClearListeners();
                // Built-in listeners are registered before configured ones. Registration rejects a
                // second listener of the same concrete type, so a configured handler naming a
                // built-in type is not added again.
                RegisterInternalListener();

                //然后再注册配置中的监听器
                VALRELIO.Runtime.Config.VALRELIOConfiguration config = VALRELIO.Runtime.Config.VALRELIOConfigurationManager.VALRELIOConfiguration;
                //是否存在listener 信息判断
                bool existConfig = config.IsExistSection(LISTENER);
                // A missing section is only logged; GetSection is still called below.
                if (!existConfig)
                {
                    logger.WriteTraceLog(LogLevel.Info, "没有配置LISTENER信息 模块名称：listener");
                }

                VALRELIO.Runtime.Config.Runtime.ListenerConfigSection listenerConfig = config.GetSection<VALRELIO.Runtime.Config.Runtime.ListenerConfigSection>();

                foreach (VALRELIO.Runtime.Config.Runtime.Handler handler in listenerConfig.Handlers)
                {
                   
                        // Passes throwOnError as true to the resolver for every configured handler
                        // type name.
                        RegisterRuntimeListener(handler.TypeName, true);
                    
                                    
                }
            }
            finally
            {
                logger.EndWriteTraceLog(beginInvokeTime, LogLevel.Info, "注册所有监听器完成");
            }
        }

        /// <summary>
        /// 注册框架内部使用的监听器。
        /// </summary>
        private void RegisterInternalListener()
        {
        
            //注册系统启动监听器
            RegisterRuntimeListener(RuntimeResolver.CreateQualifiedName(typeof(SystemStartupListener)), true);   //顺序很重要

           
            // These types are given as assembly-qualified names resolved at runtime, not through
            // typeof. Their order here is the order in which non-parallel listeners receive
            // OnStart.
            RegisterRuntimeListener("VALRELIO.Runtime.Core.Databases.DatabaseStartupListener, VALRELIO.Runtime.Core", true);
            RegisterRuntimeListener("VALRELIO.Runtime.Metadata.MetadataEngineStartupListener, VALRELIO.Runtime.Metadata", true);
            RegisterRuntimeListener("VALRELIO.Runtime.NamedSql.NamedSqlListener, VALRELIO.Runtime.DataService", true);
            RegisterRuntimeListener("VALRELIO.Runtime.EntityService.EntityServiceListener, VALRELIO.Runtime.EntityService", true);
            RegisterRuntimeListener("VALRELIO.Runtime.Biz.ServiceStartupListener, VALRELIO.Runtime.Biz", true);
            RegisterRuntimeListener("VALRELIO.Runtime.Biz.Event.EventStartupListener, VALRELIO.Runtime.Biz", true);
            RegisterRuntimeListener("VALRELIO.Runtime.WebUI.WebUIStartupListener, VALRELIO.Runtime.WebUI", true);
        }

        private void RegisterRuntimeListener(string listenerClass, bool throwOnError)
        {


            // The null branch below is reached only when the resolver returns null instead of
            // throwing.
            Type type = RuntimeResolver.ResolveRuntimeType(listenerClass, throwOnError);

            if (type == null)
            {
                logger.WriteSystemLog(LogLevel.Exception, string.Format("未找到类型为[{0}]的监听器", listenerClass));
                logger.WriteTraceLog(LogLevel.Exception, string.Format("未找到类型为[{0}]的监听器", listenerClass));
                return;
            }

            IRuntimeListener listener = null;
           
                // Activator.CreateInstance needs a parameterless constructor on the listener type.
                // Each listener then gets a back-reference to this instance.
                listener = Activator.CreateInstance(type) as IRuntimeListener;
                listener.RuntimeInstance = this;
         

            _listenerManager.RegisterListener(listener);


            logger.WriteSystemLog(LogLevel.Info, string.Format("注册监听器成功: [{0}]", listenerClass));
            logger.WriteTraceLog(LogLevel.Info, string.Format("注册监听器成功: [{0}]", listenerClass));
        }

        #region Dispose Methods

        /// <summary>
        /// Repeated calls do nothing because of the flag, which is set only after Stop returns.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                InnerDispose();
                _isDisposed = true;
            }
        }

        private void InnerDispose()
        {
            this.Stop();
        }

        #endregion Dispose Methods
    }
}
