/*
 * Logging contract with two channels, trace and system. Each has a plain-message form and a
 * callback form that receives a format handler.
 */
using System;

namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// 日志接口
    /// </summary>
    public interface IGTPLog
    {
        void WriteTraceLog(LogLevel level, string message);
        void WriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessage);
        void WriteSystemLog(LogLevel level, string message);
        void WriteSystemLog(LogLevel level, Action<FormatMessageHandler> formatMessage);
        void WriteExceptionLog(Exception exception);

        /// <summary>
        /// 写开始日志，返回开始时间戳，交给 EndWriteTraceLog 计算耗时。
        /// </summary>
        long BeginWriteTraceLog(LogLevel level, string message);
        /// <summary>
        /// The Begin and End pairs time an operation: the value Begin returns is passed back to
        /// End, which reports the elapsed time.
        /// </summary>
        long BeginWriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessage);
        void EndWriteTraceLog(long beginTimestamp, LogLevel level, string message);
        void EndWriteTraceLog(long beginTimestamp, LogLevel level, Action<FormatMessageHandler> formatMessage);
    }
}
