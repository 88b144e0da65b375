using System;
using log4net;

namespace Velnelor.Desktop.Note
{
    /// <summary>
    /// The Note logs through log4net (configured from the app config by XmlConfigurator). Declared in
    /// the Note's own namespace, so the Note files find this one before the ILogger one in
    /// Velnelor.Desktop.Common.Logging.
    /// </summary>
    public static class VelnelorDesktopLogger
    {
        public static ILog GetALog<T>()
        {
            return LogManager.GetLogger(typeof(T));
        }

        public static void LogException(this ILog log, Exception ex)
        {
            log.Error(ex.Message, ex);
        }
    }
}
