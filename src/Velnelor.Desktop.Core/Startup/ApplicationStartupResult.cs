/*
 * Holds the data of one application startup: the overall outcome with its timing and error
 * message, one record per step, and a status object describing initialisation, pending migration
 * and the current browser engine.
 */
using Velnelor.Desktop.Core.Browser;

namespace Velnelor.Desktop.Core.Startup;

/// <summary>
/// Result of an application startup run
/// </summary>
public class ApplicationStartupResult
{
    public bool IsSuccessful { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    /// <summary>
    /// Computed from the two stamps; while EndTime is unset it is negative.
    /// </summary>
    public TimeSpan Duration => EndTime - StartTime;
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// One entry per startup step, in the order they were added.
    /// </summary>
    public List<ApplicationStartupStep> Steps { get; set; } = new();
}

public class ApplicationStartupStep
{
    public string StepName { get; set; } = string.Empty;
    public bool IsSuccessful { get; set; }
    public bool RequiresMigration { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public TimeSpan Duration => EndTime - StartTime;
    public string? Message { get; set; }
    public string? ErrorMessage { get; set; }
}

/// <summary>
/// Represents the application startup status with browser configuration
/// </summary>
public class ApplicationStartupStatus
{
    public bool IsInitialized { get; set; }
    public DateTime? LastStartupTime { get; set; }
    public bool HasPendingMigration { get; set; }
    /// <summary>
    /// Defaults to WebView2 until something sets another engine.
    /// </summary>
    public WebViewEngineType CurrentBrowserEngine { get; set; } = WebViewEngineType.WebView2;
    public bool LastStartupSuccessful { get; set; }
}
