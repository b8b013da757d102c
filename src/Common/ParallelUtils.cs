/*
 * Thin helpers over the Task Parallel Library. One starts a single action on the thread pool and
 * returns its task; the other runs an action for every item in parallel and blocks until all are
 * done, logging each item first at Trace level.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// 并行执行工具
    /// </summary>
    public static class ParallelUtils
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger(typeof(ParallelUtils));

        /// <summary>
        /// 在线程池中对 item 执行 action，返回其任务。
        /// </summary>
        public static Task RunParalledTask<T>(T item, Action<T> action)
        {
            // An exception from action is stored in the returned task, not thrown to the caller.
            return Task.Factory.StartNew(() => action(item));
        }

        /// <summary>
        /// 对每一项并行执行 action，并等待全部完成；logText 给出每一项开始时写的日志。
        /// </summary>
        public static void ParallelAndWaitAll<T>(IEnumerable<T> items, Action<T> action, Func<T, string> logText)
        {
            // Items run in no fixed order. Exceptions from any item are rethrown together as an
            // AggregateException once the loop ends. logText runs on the worker thread just before
            // action.
            Parallel.ForEach(items, item =>
            {
                logger.WriteTraceLog(LogLevel.Trace, logText(item));
                action(item);
            });
        }
    }
}
