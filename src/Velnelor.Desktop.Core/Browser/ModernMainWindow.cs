using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Browser;

/// <summary>
/// Modern main window implementation using WebView2
/// </summary>
public class ModernMainWindow : IModernMainWindow, IDisposable
{
    private readonly ILogger _logger;
    /// <summary>
    /// Guards against disposing the engine twice when Dispose is called repeatedly.
    /// </summary>
    private bool _disposed = false;

    public IWebViewEngine Engine { get; }

    public ModernMainWindow(IWebViewEngine engine, ILogger logger)
    {
        Engine = engine ?? throw new ArgumentNullException(nameof(engine));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void Show()
    {
        _logger.LogInformation("Showing modern main window with {EngineName}", Engine.EngineName);
        // The actual window showing would be handled by the UI layer
    }

    public void Hide()
    {
        _logger.LogInformation("Hiding modern main window");
        // The actual window hiding would be handled by the UI layer
    }

    public async Task NavigateAsync(string url)
    {
        await Engine.NavigateToAsync(url);
    }

    public async Task ExecuteJavaScriptAsync(string script)
    {
        // The script result is requested as object and dropped; callers get only completion or an
        // exception.
        await Engine.ExecuteScriptAsync<object>(script);
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        // Disposing the window disposes the shared engine, so the engine must not be used after
        // the window is disposed.
        Engine?.Dispose();
        _disposed = true;
    }
}
