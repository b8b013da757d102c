/*
 * Static entry point that holds the current runtime instance and the factory that creates it. In
 * thread-local mode both values live in RuntimeResolver.ThreadLocalStorage under keys built from
 * this type's full name, so each thread can have its own runtime; otherwise static fields hold one
 * shared pair. Start refuses to run when an instance already exists, sets the resource path,
 * creates and publishes the instance, and only then starts it. Stop detaches the instance before
 * disposing it.
 */
using System;
using System.Collections;
using System.IO;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Resources;

namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// Runtime管理器。
    /// </summary>
    ///<remarks>
    ///RuntimeManager管理Runtime环境的状态。
    ///</remarks>
    public static class RuntimeManager
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger(typeof(RuntimeManager));

        private static IRuntimeInstance _instance = null;
        /// <summary>
        /// This default fills only the static field. In thread-local mode the per-thread slot reads
        /// null, because Hashtable returns null for a missing key, until InstanceFactory is
        /// assigned on that thread.
        /// </summary>
        private static IRuntimeInstanceFactory _factory = new DefaultRuntimeInstanceFactory();

        internal static IRuntimeInstance Instance
        {
            get
            {
                if (RuntimeResolver.ThreadLocalMode)
                {
                    // The key is "VALRELIO.Runtime.Core.RuntimeManager._instance". The factory
                    // uses the same prefix with "._factory".
                    string key = typeof(RuntimeManager).FullName + "._instance";

                    Hashtable ht = RuntimeResolver.ThreadLocalStorage;

                    return (IRuntimeInstance)ht[key];
                }
                else
                {
                    return _instance;
                }
            }
            private set
            {
                if (RuntimeResolver.ThreadLocalMode)
                {
                    string key = typeof(RuntimeManager).FullName + "._instance";

                    Hashtable ht = RuntimeResolver.ThreadLocalStorage;

                    ht[key] = value;
                }
                else
                {
                    _instance = value;
                }
            }
        }

        internal static IRuntimeInstanceFactory InstanceFactory
        {
            get
            {
                if (RuntimeResolver.ThreadLocalMode)
                {
                    string key = typeof(RuntimeManager).FullName + "._factory";

                    Hashtable ht = RuntimeResolver.ThreadLocalStorage;

                    return (IRuntimeInstanceFactory)ht[key];
                }
                else
                {
                    return _factory;
                }
            }
            set
            {
                if (RuntimeResolver.ThreadLocalMode)
                {
                    string key = typeof(RuntimeManager).FullName + "._factory";

                    Hashtable ht = RuntimeResolver.ThreadLocalStorage;

                    ht[key] = value;
                }
                else
                {
                    _factory = value;
                }
            }
        }

        /// <summary>
        /// 获得一个值，表示当前的运行时环境是否已经启动了。
        /// </summary>
        public static bool IsStarted
        {
            // True as soon as Start assigns Instance, before instance.Start finishes. If that call
            // throws, the instance stays published, and further Start calls throw
            // REPEAT_START_RUNTIME until Stop runs.
            get
            {
                return Instance != null;
            }
        }

     
        /// <summary>
        /// 启动runtime实例，使用应用程序目录作为根路径。
        /// </summary>
      
        #region Start
        public static void Start()
        {
            Start(VALRELIOConfigurationManager.AppDirectory);          
        }

       

        internal static void Start(string rootPath)
        {
            if (IsStarted)
            {
                logger.WriteTraceLog(LogLevel.Exception, "runtime重复启动");
                
                throw new VALRELIORuntimeException(RuntimeErrorCode.REPEAT_START_RUNTIME);
            }

            // Path.Combine appends "Biz" to the root, so a root of "app" gives "app\Biz" on
            // Windows.
            string bizPath = System.IO.Path.Combine(rootPath, "Biz");
            //修改资源文件，不使用配置
            ResourceBundleManager.SetRuntimeResourcePath(bizPath);
            IRuntimeInstance instance = InstanceFactory.Create();

            // Published before Start, so IsStarted is already true while the listeners are
            // starting.
            Instance = instance;

            instance.Start();
        }
        #endregion

        /// <summary>
        /// 关闭当前的运行时环境。
        /// </summary>
        public static void Stop()
        {
            if (IsStarted)
            {
                var oldInstance = Instance;

                // Cleared before disposal, so a new Start can proceed afterwards however disposal
                // turns out.
                Instance = null;

                oldInstance.Dispose();
            }
        }


        /// <summary>
        /// 重启当前的运行时环境。
        /// </summary>
        public static void Restart()
        {
            // Always restarts from the application directory, even if the earlier Start used
            // another root.
            Stop();
            Start();
        }

        internal static void Restart(string rootPath)
        {
            Stop();
            Start(rootPath);
        }



        #region Private Class

        /// <summary>
        /// Creates each RuntimeInstance through its parameterless constructor, which gives it the
        /// default listener manager.
        /// </summary>
        private class DefaultRuntimeInstanceFactory : IRuntimeInstanceFactory
        {
            public IRuntimeInstance Create()
            {
                return new RuntimeInstance();
            }
        }

        #endregion
    }
}
