/*
 * Holds a request context per thread: a value set on one thread is invisible to others and is null
 * on any thread that has not set it.
 */
using System;
using System.Globalization;

namespace VALRELIO.Runtime.Common.Context
{
    /// <summary>
    /// 数据上下文管理器，请求上下文由宿主按线程设置。
    /// </summary>
    public static class DataContextManager
    {
        [ThreadStatic]
        private static RequestContext _requestContext;

        public static RequestContext RequestContext
        {
            get { return _requestContext; }
            set { _requestContext = value; }
        }
    }

    /// <summary>
    /// 请求上下文
    /// </summary>
    public class RequestContext
    {
        /// <summary>
        /// 客户端的区域/文化
        /// </summary>
        public CultureInfo ClientCulture { get; set; }
    }
}
