/*
 * Hands out loggers that write one line per call through System.Diagnostics.Trace, so output
 * appears only where Trace listeners are attached. Every GetLogger call makes a new TraceLog named
 * by the type's full name. Every method writes; no level is filtered. Callback overloads build
 * their text through Format before writing. The Begin and End methods pair a trace line with a
 * Stopwatch timestamp to report elapsed milliseconds.
 */
using System;
using System.Diagnostics;

namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// 日志管理器，日志经 System.Diagnostics.Trace 输出。
    /// </summary>
    public static class VALRELIOLogManager
    {
        public static IGTPLog GetLogger<T>()
        {
            return GetLogger(typeof(T));
        }

        public static IGTPLog GetLogger(Type type)
        {
            return new TraceLog(type.FullName);
        }

        private class TraceLog : IGTPLog
        {
            private readonly string _name;

            public TraceLog(string name)
            {
                _name = name;
            }

            private void Write(string category, LogLevel level, string message)
            {
                // Local time, level name, channel, logger name and message, e.g. "[Info] System
                // Ns.DatabaseStartupListener: text" after the timestamp.
                Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}", DateTime.Now, level, category, _name, message));
            }

            private static string Format(Action<FormatMessageHandler> formatMessage)
            {
                string message = null;
                // The callback runs synchronously. If it calls the handler twice, the last text
                // wins. If it never calls it, message stays null and the line ends with an empty
                // message. Fewer args than placeholders makes string.Format throw.
                formatMessage((format, args) => message = string.Format(format, args));
                return message;
            }

            public void WriteTraceLog(LogLevel level, string message)
            {
                Write("Trace", level, message);
            }

            public void WriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessage)
            {
                Write("Trace", level, Format(formatMessage));
            }

            public void WriteSystemLog(LogLevel level, string message)
            {
                Write("System", level, message);
            }

            public void WriteSystemLog(LogLevel level, Action<FormatMessageHandler> formatMessage)
            {
                Write("System", level, Format(formatMessage));
            }

            public void WriteExceptionLog(Exception exception)
            {
                // Exceptions go to the trace channel at level Exception. ToString includes the
                // stack trace and inner exceptions.
                Write("Trace", LogLevel.Exception, exception.ToString());
            }

            public long BeginWriteTraceLog(LogLevel level, string message)
            {
                WriteTraceLog(level, message);
                // The timestamp is taken after the begin line is written, so writing it is not
                // counted.
                return Stopwatch.GetTimestamp();
            }

            public long BeginWriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessage)
            {
                // The message is formatted before timing starts, so formatting is not counted
                // either.
                return BeginWriteTraceLog(level, Format(formatMessage));
            }

            public void EndWriteTraceLog(long beginTimestamp, LogLevel level, string message)
            {
                // Ticks are converted to milliseconds with integer division. With Frequency
                // 10,000,000, a difference of 25,000,000 gives 2500 ms, and 9,999 gives 0.
                long elapsed = (Stopwatch.GetTimestamp() - beginTimestamp) * 1000 / Stopwatch.Frequency;
                WriteTraceLog(level, string.Format("{0} ({1} ms)", message, elapsed));
            }

            public void EndWriteTraceLog(long beginTimestamp, LogLevel level, Action<FormatMessageHandler> formatMessage)
            {
                EndWriteTraceLog(beginTimestamp, level, Format(formatMessage));
            }
        }
    }
}
