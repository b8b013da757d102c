/*
 * Keeps an ordered list of listeners, at most one per concrete type, and applies a start or stop
 * callback to each in registration order. StartListener builds one RuntimeEventArgs from the
 * current configuration. That same object is also passed to OnStop later. A failing OnStart call
 * is not caught here. When listeners run inline, it stops the pass; when they run as tasks, it
 * comes out of the final wait. StopListener empties the list, so listeners must be registered
 * again before the next start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Common;
using System.Threading.Tasks;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 监听器管理器
    /// </summary>
    /// <remarks>
    /// 监听器管理器负责管理运行时监听器，并且管理监听器对象的生命周期。
    /// 构造IRuntimeListener对象，并且向ListenerManager注册。
    /// 启动时调用OnStart()，停止或清空时调用OnStop()。
    /// 停止时由监听器抛出的异常会被记录并吸收。
    /// 允许并行的监听器以异步任务执行，管理器等待所有异步任务完成。
    /// </remarks>
    internal class RuntimeListenerManager : IRuntimeListenerManager
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<RuntimeListenerManager>();

        /// <summary>
        /// Built in StartListener and reused by ClearListeners. It stays null if ClearListeners
        /// runs before any start.
        /// </summary>
        private RuntimeEventArgs _runtimeEventArgs;
        private List<IRuntimeListener> _listeners;
        /// <summary>
        /// Not read anywhere in this class; StopListener only sets it to null.
        /// </summary>
        private IRuntimeInstance _instance;

        internal RuntimeListenerManager(IRuntimeInstance instance)
        {
            _listeners = new List<IRuntimeListener>();
            _instance = instance;
        }

        public void StartListener()
        {
            long beginInvokeTime = logger.BeginWriteTraceLog(LogLevel.Info, "开始启动所有监听器");

            try
            {
                //构造事件参数
                _runtimeEventArgs = PrepareRuntimeEventArg();

                // An exception from OnStart passes through the finally. For an inline listener,
                // this means later listeners in the list are never started.
                Action<IRuntimeListener> action = (listener) =>
                {
                    long invokeTime = logger.BeginWriteTraceLog(LogLevel.Info, "开始启动监听器: " + listener.GetType().FullName);

                    try
                    {
                        listener.OnStart(_runtimeEventArgs);
                    }
                    finally
                    {
                        logger.EndWriteTraceLog(invokeTime, LogLevel.Info, "启动监听器完成: " + listener.GetType().FullName);
                    }
                };

                this.DoListenerAction(action);
            }
            finally
            {
                logger.EndWriteTraceLog(beginInvokeTime, LogLevel.Info, "启动所有监听器完成");
            }
        }

        public void StopListener()
        {
            long beginInvokeTime = logger.BeginWriteTraceLog(LogLevel.Info, "开始停止所有监听器");

            try
            {
                // After this call the list is empty, so a later StartListener has nothing to start
                // until listeners are registered again.
                this.ClearListeners();
                _instance = null;
            }
            finally
            {
                logger.EndWriteTraceLog(beginInvokeTime, LogLevel.Info, "停止所有监听器完成");
            }
        }

        private RuntimeEventArgs PrepareRuntimeEventArg()
        {
         

            RuntimeEventArgs e = new RuntimeEventArgs(VALRELIOConfigurationManager.VALRELIOConfiguration);

            return e;

        }

        public void ClearListeners()
        {

            Action<IRuntimeListener> action = (listener) =>
            {
                long invokeTime = logger.BeginWriteTraceLog(LogLevel.Info, "开始停止监听器: " + listener.GetType().FullName);

                try
                {
                   
                    try
                    {
                        listener.OnStop(_runtimeEventArgs);
                    }
                    catch (Exception ex)
                    {
                        logger.WriteTraceLog(LogLevel.Exception, ex.Message);
                    }
                }
                finally
                {
                    logger.EndWriteTraceLog(invokeTime, LogLevel.Info, "停止监听器完成: " + listener.GetType().FullName);
                }
            };

            this.DoListenerAction(action);

            // Runs only after DoListenerAction returns, so if the wait rethrows, the list keeps
            // its entries.
            _listeners.Clear();
        }

        /// <summary>
        /// Inline listeners run during the loop, so parallel tasks may overlap later inline ones.
        /// With [A inline, B parallel, C inline], A runs, B's task is started, C runs, and then the
        /// method waits for B.
        /// </summary>
        private void DoListenerAction(Action<IRuntimeListener> action)
        {
            List<Task> tasks = new List<Task>();

            foreach (IRuntimeListener listener in _listeners)
            {
                bool allowParalled = this.AllowParalled(listener);

                Task task = this.DoListenerActionInternal(listener, action, allowParalled);

                if (task != null)
                {
                    tasks.Add(task);
                }
            }

            if (tasks.Count > 0)
            {
                long beginInvokeTime = logger.BeginWriteTraceLog(LogLevel.Info, "开始等待所有异步Listerner完成");

                try
                {
                    // Task.WaitAll throws AggregateException if any task faulted. It is logged
                    // here and rethrown.
                    Task.WaitAll(tasks.ToArray());

                }
                catch (Exception e)
                {
                    logger.WriteExceptionLog(e);
                    throw;
                }
                finally
                {
                    logger.EndWriteTraceLog(beginInvokeTime, LogLevel.Info, "结束等待");
                }
            }
        }

        private Task DoListenerActionInternal(IRuntimeListener listener, Action<IRuntimeListener> action, bool allowParalled)
        {
            if (allowParalled)
            {
                long invokeTime = logger.BeginWriteTraceLog(LogLevel.Info, (m) =>
                {
                    m("开始异步初始化监听器:{0}", listener.GetType().FullName);
                });

                // The returned task is collected by DoListenerAction, which waits on all such
                // tasks together.
                Task task = ParallelUtils.RunParalledTask(listener, action);

                logger.EndWriteTraceLog(invokeTime, LogLevel.Info, (m) =>
                {
                    m("开始异步初始化监听器:{0}", listener.GetType().FullName);
                });

                return task;
            }
            else
            {
                action(listener);
                return null;
            }
        }

        private bool AllowParalled(IRuntimeListener listener)
        {
            // Only IRuntimeListener2 implementations with AllowParallel set to true run as tasks;
            // plain IRuntimeListener instances always run inline.
            return (listener is IRuntimeListener2) && (listener as IRuntimeListener2).AllowParallel;

        }

        /// <summary>
        /// A duplicate keeps the first registration and returns false. RuntimeInstance ignores this
        /// return value.
        /// </summary>
        public bool RegisterListener(IRuntimeListener listener)
        {
            //如果没有相同类型的元素则允许注册
            if (!this.Exists(listener))
            {
                _listeners.Add(listener);
                return true;
            }
            else
            {
                return false;
            }
        }

        #region Private Methods

        /// <summary>
        /// Compares exact runtime types, so a subclass of a registered listener type counts as a
        /// different type.
        /// </summary>
        private bool Exists(IRuntimeListener listener)
        {
            Type type = listener.GetType();

            foreach (IRuntimeListener item in _listeners)
            {
                if (item.GetType() == type)
                {
                    logger.WriteTraceLog(LogLevel.Warn, string.Format("已存在类型相同的监听器[{0}]", listener.GetType().FullName));
                    return true;
                }
            }

            return false;
        }

        #endregion Private Methods


    }
}
