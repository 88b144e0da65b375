using System;
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.LoggingAndIoC
{
    /// <summary>
    /// Where the application writes its log: Log/ under the settings folder on Windows,
    /// ~/Library/Logs/Velnelor/Velnelor on the Mac.
    /// </summary>
    public static class VelnelorLogPaths
    {
        public static string MainAppLogPath => Path.Combine(
            OperatingSystem.IsMacOS()
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Logs", "Velnelor", "Velnelor")
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Velnelor", "Velnelor", "Log"),
            "Velnelor.log");
    }

    public static class VelnelorFileSinkExtensions
    {
        /// <summary>
        /// Appends log lines to a file. The section may name another file (Path) and a minimum
        /// level (LogLevel); without them the given path and every level are used.
        /// </summary>
        public static ILoggingBuilder AddVelnelorFileSink(this ILoggingBuilder builder, IConfiguration configuration, string path, string sectionName)
        {
            var section = configuration.GetSection(sectionName);
            var filePath = section["Path"] ?? path;
            var minimumLevel = Enum.TryParse<LogLevel>(section["LogLevel"], out var level) ? level : LogLevel.Trace;
            // Made by the container, so disposing the container disposes it.
            builder.Services.AddSingleton<ILoggerProvider>(_ => new VelnelorFileLoggerProvider(filePath, minimumLevel));
            return builder;
        }
    }

    public sealed class VelnelorFileLoggerProvider : ILoggerProvider
    {
        private readonly object _lock = new object();
        private readonly string _filePath;
        private readonly LogLevel _minimumLevel;
        private bool _disposed;

        public VelnelorFileLoggerProvider(string filePath, LogLevel minimumLevel)
        {
            _filePath = filePath;
            _minimumLevel = minimumLevel;
        }

        public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

        /// <summary>
        /// Loggers still held by work under way when the program quits then write nothing.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
            }
        }

        private void Write(string line)
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
                    File.AppendAllText(_filePath, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // A log line that cannot be written is dropped rather than failing the caller.
                }
            }
        }

        private sealed class FileLogger : ILogger
        {
            private readonly VelnelorFileLoggerProvider _provider;
            private readonly string _category;

            public FileLogger(VelnelorFileLoggerProvider provider, string category)
            {
                _provider = provider;
                _category = category;
            }

            public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

            public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None && logLevel >= _provider._minimumLevel;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (!IsEnabled(logLevel))
                {
                    return;
                }

                var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Environment.CurrentManagedThreadId}] {logLevel} {_category} - {formatter(state, exception)}";
                _provider.Write(exception == null ? line : line + Environment.NewLine + exception);
            }
        }
    }
}
