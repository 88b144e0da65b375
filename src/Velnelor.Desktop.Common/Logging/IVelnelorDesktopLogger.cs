/*
 * Creates typed loggers and writes the application version to a given logger through a version
 * provider.
 */
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Abstractions;

namespace Velnelor.Desktop.Common.Logging
{
    public interface IVelnelorDesktopLogger
    {
        ILogger GetLog<T>();
        void LogApplicationVersion(ILogger log, IVersionProvider versionProvider);
    }
}
