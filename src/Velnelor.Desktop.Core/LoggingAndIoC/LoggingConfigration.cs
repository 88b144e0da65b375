/*
 * Passes the given ILoggerFactory to VelnelorDesktopLogger.SetLoggerFactory, which is all
 * Configure does.
 */
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;


namespace Velnelor.Desktop.Core.LoggingAndIoC;

public static class LoggingConfigration
{
    public static void Configure(ILoggerFactory loggerFactory)
    {
        VelnelorDesktopLogger.SetLoggerFactory(loggerFactory);
    }
}
