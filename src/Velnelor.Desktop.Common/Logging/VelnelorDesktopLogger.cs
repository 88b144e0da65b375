/*
 * A static holder for the process-wide logger factory; the instance members forward to the static
 * ones so callers can depend on the interface.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Velnelor.Desktop.Common.Abstractions;

namespace Velnelor.Desktop.Common.Logging
{
    /// <summary>
    /// Hands out loggers from the factory the application sets at start-up; before that, and once
    /// the container has disposed it, they write nothing.
    /// </summary>
    public class VelnelorDesktopLogger : IVelnelorDesktopLogger
    {
        /// <summary>
        /// Static, so every caller shares the factory; a logger taken before SetLoggerFactory comes
        /// from the null factory and stays silent after the factory is replaced.
        /// </summary>
        private static ILoggerFactory _loggerFactory = NullLoggerFactory.Instance;

        public static void SetLoggerFactory(ILoggerFactory loggerFactory)
        {
            // Null falls back to the null factory, so GetALog never dereferences null.
            _loggerFactory = loggerFactory ?? NullLoggerFactory.Instance;
        }

        public static ILogger GetALog<T>()
        {
            try
            {
                return _loggerFactory.CreateLogger<T>();
            }
            catch (ObjectDisposedException)
            {
                return NullLogger.Instance;
            }
        }

        public static void LogException(ILogger log, Exception ex, bool logAsInfo = false)
        {
            log.LogException(ex, logAsInfo);
        }

        public ILogger GetLog<T>()
        {
            return GetALog<T>();
        }

        public void LogApplicationVersion(ILogger log, IVersionProvider versionProvider)
        {
            log.LogApplicationVersion(versionProvider);
        }
    }
}
