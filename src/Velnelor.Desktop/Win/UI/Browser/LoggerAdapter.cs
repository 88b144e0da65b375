using System;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Win.UI.Browser;

/// <summary>
/// Adapter that wraps a non-generic ILogger as an ILogger<T> implementation
/// </summary>
/// <typeparam name="T">The type context for the logger category</typeparam>
internal class LoggerAdapter<T> : ILogger<T>
{
    /// <summary>
    /// Every call forwards to this logger unchanged, so its own category is used, not one derived
    /// from T.
    /// </summary>
    private readonly ILogger _innerLogger;

    public LoggerAdapter(ILogger innerLogger)
    {
        // Fails at construction so later logging calls never meet a null inner logger.
        _innerLogger = innerLogger ?? throw new ArgumentNullException(nameof(innerLogger));
    }

    public IDisposable BeginScope<TState>(TState state) where TState : notnull
    {
        return _innerLogger.BeginScope(state);
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        return _innerLogger.IsEnabled(logLevel);
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        _innerLogger.Log(logLevel, eventId, state, exception, formatter);
    }
}
