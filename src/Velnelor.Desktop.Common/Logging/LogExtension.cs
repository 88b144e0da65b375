/*
 * Logging helpers for ILogger: a startup banner that also raises the thread pool minimums, trace
 * shortcuts guarded by a level check, and error logging that can be lowered to information.
 */
using System.Threading;
using Velnelor.Desktop.Common.Abstractions;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Common.Logging
{
    public static class LogExtension
    {
        public static void LogApplicationVersion(this ILogger log, IVersionProvider versionProvider)
        {
            // An empty entry separates this start from earlier output in the log.
            log.LogInformation(string.Empty);
            log.LogInformation("########### START : {Version}", versionProvider.ApplicationFileVersion);
            
            ThreadPool.GetMinThreads(out var oldWorker, out var oldIoc);
            log.LogInformation("OldThreadPool: [{MinWorker}, {MinIoc}]", oldWorker, oldIoc);
            
            // Changes the process-wide minimum of both worker and I/O completion threads to 5 as a
            // side effect of logging; the following read logs whatever values actually took
            // effect.
            ThreadPool.SetMinThreads(5, 5);
            ThreadPool.GetMinThreads(out var newWorker, out var newIoc);
            log.LogInformation("NewThreadPool: [{MinWorker}, {MinIoc}]", newWorker, newIoc);
        }

        // Extension methods for common logging patterns
        public static void Trace(this ILogger log, string message)
        {
            // The message is passed as an argument to a fixed template, so braces inside it are
            // not treated as placeholders.
            if (log.IsEnabled(LogLevel.Trace))
            {
                log.LogTrace("{Message}", message);
            }
        }

        public static void TraceFormat(this ILogger log, string format, params object[] args)
        {
            if (log.IsEnabled(LogLevel.Trace))
            {
                // Here the text itself is the template, so its placeholders are filled from args
                // in order.
                log.LogTrace(format, args);
            }
        }

        public static void Trace(this ILogger log, string message, Exception ex)
        {
            if (log.IsEnabled(LogLevel.Trace))
            {
                log.LogTrace(ex, "{Message}", message);
            }
        }

        public static bool IsTraceEnabled(this ILogger log) => log.IsEnabled(LogLevel.Trace);

        /// <summary>
        /// Logs an exception as an error, or as information for failures that are expected.
        /// </summary>
        public static void LogException(this ILogger log, Exception ex, bool logAsInfo = false)
        {
            // With logAsInfo the exception is still attached, only at Information level instead of
            // Error.
            if (logAsInfo)
            {
                log.LogInformation(ex, "{Message}", ex.Message);
            }
            else
            {
                log.LogError(ex, "{Message}", ex.Message);
            }
        }
    }
}
