/*
 * Levels run from Trace (0) to Exception (6). Each upper-case member has the same value as its
 * mixed-case twin, so the two compare equal.
 */
namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// 日志级别。大写的名称是同一级别的别名。
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        /// <summary>
        /// 使用记录，例如注册了哪个运行期类型
        /// </summary>
        Use,
        Warn,
        Error,
        Exception,

        TRACE = Trace,
        DEBUG = Debug,
        INFO = Info,
        USE = Use,
        WARN = Warn,
        ERROR = Error,
        EXCEPTION = Exception
    }

    /// <summary>
    /// 格式化日志消息：格式串加参数。
    /// </summary>
    public delegate void FormatMessageHandler(string format, params object[] args);
}
