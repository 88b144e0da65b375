/*
 * Gives ILogger extension methods that write fixed, structured log events for app lifecycle, UI
 * components, script runs, WebView navigation, memory and timing figures, DI container setup and
 * exceptions. Each event is a static delegate built once by LoggerMessage.Define with a set level,
 * a numbered EventId and a message template. Each public method only forwards its arguments to the
 * matching delegate. The delegates check whether the logger has the level enabled before
 * formatting, so disabled events cost little. Event IDs are grouped by thousand: 1xxx lifecycle,
 * 2xxx UI, 3xxx WebView, 4xxx performance, 5xxx container, 9xxx errors.
 */
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Logging;

/// <summary>
/// Performance-optimized structured logging extensions using LoggerMessage delegates
/// Provides high-performance logging methods for critical application events
/// </summary>
public static class LoggingPerformanceExtensions
{
    // UI and Application Lifecycle Events
    private static readonly Action<ILogger, string, Exception?> _applicationStarting =
        LoggerMessage.Define<string>(LogLevel.Information, new EventId(1001, "ApplicationStarting"),
            "Application starting: {ApplicationName}");

    /// <summary>
    /// The type arguments fill the template's placeholders in order, so ApplicationName takes the
    /// string and StartupTime the TimeSpan; swapping either order attaches values to the wrong
    /// structured property names.
    /// </summary>
    private static readonly Action<ILogger, string, TimeSpan, Exception?> _applicationStarted =
        LoggerMessage.Define<string, TimeSpan>(LogLevel.Information, new EventId(1002, "ApplicationStarted"),
            "Application {ApplicationName} started successfully in {StartupTime}");

    private static readonly Action<ILogger, string, Exception?> _applicationStopping =
        LoggerMessage.Define<string>(LogLevel.Information, new EventId(1003, "ApplicationStopping"),
            "Application {ApplicationName} is stopping");

    private static readonly Action<ILogger, string, Exception?> _applicationStopped =
        LoggerMessage.Define<string>(LogLevel.Information, new EventId(1004, "ApplicationStopped"),
            "Application {ApplicationName} stopped");

    // UI Component Events
    private static readonly Action<ILogger, string, Exception?> _uiInitializing =
        LoggerMessage.Define<string>(LogLevel.Debug, new EventId(2001, "UIInitializing"),
            "Initializing UI component: {ComponentName}");

    /// <summary>
    /// Logged at Debug, so with a minimum level of Information these initialization timings are
    /// dropped before the template is formatted.
    /// </summary>
    private static readonly Action<ILogger, string, TimeSpan, Exception?> _uiInitialized =
        LoggerMessage.Define<string, TimeSpan>(LogLevel.Debug, new EventId(2002, "UIInitialized"),
            "UI component {ComponentName} initialized in {InitializationTime}");

    /// <summary>
    /// Trace level, with the whole script text as the Script property; nothing here trims it, so
    /// long scripts appear in full whenever Trace is enabled.
    /// </summary>
    private static readonly Action<ILogger, string, string, Exception?> _javascriptExecuting =
        LoggerMessage.Define<string, string>(LogLevel.Trace, new EventId(2003, "JavaScriptExecuting"),
            "Executing JavaScript in {Context}: {Script}");

    private static readonly Action<ILogger, string, Exception?> _javascriptExecuted =
        LoggerMessage.Define<string>(LogLevel.Trace, new EventId(2004, "JavaScriptExecuted"),
            "JavaScript execution completed in {Context}");

    // WebView Events
    private static readonly Action<ILogger, string, Exception?> _webViewNavigating =
        LoggerMessage.Define<string>(LogLevel.Debug, new EventId(3001, "WebViewNavigating"),
            "WebView navigating to: {Url}");

    private static readonly Action<ILogger, string, TimeSpan, Exception?> _webViewNavigated =
        LoggerMessage.Define<string, TimeSpan>(LogLevel.Debug, new EventId(3002, "WebViewNavigated"),
            "WebView navigation to {Url} completed in {NavigationTime}");

    /// <summary>
    /// The template puts ResourceType before Url, matching the method's resourceType-then-url
    /// argument order.
    /// </summary>
    private static readonly Action<ILogger, string, string, Exception?> _webViewResourceLoading =
        LoggerMessage.Define<string, string>(LogLevel.Trace, new EventId(3003, "WebViewResourceLoading"),
            "WebView loading resource: {ResourceType} from {Url}");

    // Performance and Memory Events
    private static readonly Action<ILogger, long, long, double, Exception?> _memoryUsageReported =
        LoggerMessage.Define<long, long, double>(LogLevel.Information, new EventId(4001, "MemoryUsageReported"),
            "Memory usage: Working Set: {WorkingSetMB}MB, Private: {PrivateMB}MB, CPU: {CpuUsage}%");

    /// <summary>
    /// Duration is formatted from the TimeSpan exactly as the caller measured it; nothing here
    /// starts or stops a timer.
    /// </summary>
    private static readonly Action<ILogger, string, TimeSpan, Exception?> _operationCompleted =
        LoggerMessage.Define<string, TimeSpan>(LogLevel.Debug, new EventId(4002, "OperationCompleted"),
            "Operation {OperationName} completed in {Duration}");

    /// <summary>
    /// The only Warning-level event in this class; both alert fields are free text passed through
    /// unchanged.
    /// </summary>
    private static readonly Action<ILogger, string, string, Exception?> _performanceAlert =
        LoggerMessage.Define<string, string>(LogLevel.Warning, new EventId(4003, "PerformanceAlert"),
            "Performance alert: {AlertType} - {Details}");

    // Container and Service Events
    private static readonly Action<ILogger, string, Exception?> _containerInitializing =
        LoggerMessage.Define<string>(LogLevel.Debug, new EventId(5001, "ContainerInitializing"),
            "Initializing DI container: {ContainerType}");

    /// <summary>
    /// Three placeholders map to string, int and TimeSpan in that order; ServiceCount is whatever
    /// count the caller supplies.
    /// </summary>
    private static readonly Action<ILogger, string, int, TimeSpan, Exception?> _containerInitialized =
        LoggerMessage.Define<string, int, TimeSpan>(LogLevel.Information, new EventId(5002, "ContainerInitialized"),
            "DI container {ContainerType} initialized with {ServiceCount} services in {InitializationTime}");

    private static readonly Action<ILogger, string, string, Exception?> _serviceResolved =
        LoggerMessage.Define<string, string>(LogLevel.Trace, new EventId(5003, "ServiceResolved"),
            "Service resolved: {ServiceType} as {ImplementationType}");

    // Error Events
    private static readonly Action<ILogger, string, string, Exception> _handledException =
        LoggerMessage.Define<string, string>(LogLevel.Error, new EventId(9001, "HandledException"),
            "Handled exception in {Context}: {ErrorMessage}");

    /// <summary>
    /// The two error delegates take a non-nullable Exception, and their methods pass the caller's
    /// exception through, so it is attached to the log entry rather than formatted into the message
    /// text.
    /// </summary>
    private static readonly Action<ILogger, string, Exception> _unhandledException =
        LoggerMessage.Define<string>(LogLevel.Critical, new EventId(9002, "UnhandledException"),
            "Unhandled exception in {Context}");

    // === APPLICATION LIFECYCLE EXTENSIONS ===

    public static void LogApplicationStarting(this ILogger logger, string applicationName)
    {
        // Non-error events pass null as the exception argument.
        _applicationStarting(logger, applicationName, null);
    }

    public static void LogApplicationStarted(this ILogger logger, string applicationName, TimeSpan startupTime)
    {
        _applicationStarted(logger, applicationName, startupTime, null);
    }

    public static void LogApplicationStopping(this ILogger logger, string applicationName)
    {
        _applicationStopping(logger, applicationName, null);
    }

    public static void LogApplicationStopped(this ILogger logger, string applicationName)
    {
        _applicationStopped(logger, applicationName, null);
    }

    // === UI COMPONENT EXTENSIONS ===

    public static void LogUIInitializing(this ILogger logger, string componentName)
    {
        _uiInitializing(logger, componentName, null);
    }

    public static void LogUIInitialized(this ILogger logger, string componentName, TimeSpan initializationTime)
    {
        _uiInitialized(logger, componentName, initializationTime, null);
    }

    public static void LogJavaScriptExecuting(this ILogger logger, string context, string script)
    {
        _javascriptExecuting(logger, context, script, null);
    }

    public static void LogJavaScriptExecuted(this ILogger logger, string context)
    {
        _javascriptExecuted(logger, context, null);
    }

    // === WEBVIEW EXTENSIONS ===

    public static void LogWebViewNavigating(this ILogger logger, string url)
    {
        _webViewNavigating(logger, url, null);
    }

    public static void LogWebViewNavigated(this ILogger logger, string url, TimeSpan navigationTime)
    {
        // navigationTime is whatever the caller measured; this method only logs it.
        _webViewNavigated(logger, url, navigationTime, null);
    }

    public static void LogWebViewResourceLoading(this ILogger logger, string resourceType, string url)
    {
        _webViewResourceLoading(logger, resourceType, url, null);
    }

    // === PERFORMANCE EXTENSIONS ===

    public static void LogMemoryUsage(this ILogger logger, long workingSetMB, long privateMB, double cpuUsage)
    {
        // Values are logged as given, and the template labels them MB and %, so callers convert
        // bytes to megabytes and compute the CPU percentage before calling.
        _memoryUsageReported(logger, workingSetMB, privateMB, cpuUsage, null);
    }

    public static void LogOperationCompleted(this ILogger logger, string operationName, TimeSpan duration)
    {
        _operationCompleted(logger, operationName, duration, null);
    }

    public static void LogPerformanceAlert(this ILogger logger, string alertType, string details)
    {
        _performanceAlert(logger, alertType, details, null);
    }

    // === CONTAINER AND SERVICE EXTENSIONS ===

    public static void LogContainerInitializing(this ILogger logger, string containerType)
    {
        _containerInitializing(logger, containerType, null);
    }

    public static void LogContainerInitialized(this ILogger logger, string containerType, int serviceCount, TimeSpan initializationTime)
    {
        _containerInitialized(logger, containerType, serviceCount, initializationTime, null);
    }

    public static void LogServiceResolved(this ILogger logger, string serviceType, string implementationType)
    {
        _serviceResolved(logger, serviceType, implementationType, null);
    }

    // === ERROR EXTENSIONS ===

    public static void LogHandledException(this ILogger logger, string context, string errorMessage, Exception exception)
    {
        // errorMessage is its own placeholder, so callers can log a summary that differs from
        // exception.Message.
        _handledException(logger, context, errorMessage, exception);
    }

    public static void LogUnhandledException(this ILogger logger, string context, Exception exception)
    {
        // Critical level; the message carries only the context, and the details come from the
        // attached exception.
        _unhandledException(logger, context, exception);
    }

    // === STRUCTURED LOGGING HELPERS ===

    /// <summary>
    /// Creates a structured logging scope with additional context
    /// </summary>
    public static IDisposable BeginPerformanceScope(this ILogger logger, string operationName, string? operationId = null)
    {
        // When operationId is null, a new GUID in "N" format (32 hex digits, no hyphens) is cut
        // with the range [..8] to its first 8 characters. Providers that record scopes attach
        // OperationName and OperationId to every entry logged until the returned IDisposable is
        // disposed, so dispose it when the operation ends, for example with a using statement.
        return logger.BeginScope(new { OperationName = operationName, OperationId = operationId ?? Guid.NewGuid().ToString("N")[..8] });
    }
}
