using System;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Velnelor.Desktop.Core.Browser;
using Velnelor.Desktop.Core.UI;

namespace Velnelor.Desktop.Win.UI.Browser;

/// <summary>
/// Makes WebView2 engines, on the UI thread, with the scheme handler (WebView2SchemeHandlerFactory)
/// serving the pages' local:, service: and local-file requests. WebView2 is the only engine here,
/// available when its runtime is installed.
/// </summary>
public class WebView2EngineFactory : IWebViewEngineFactory
{
    private readonly ISchemeHandler _schemeHandler;
    private readonly ILogger<WebView2Engine> _engineLogger;

    public WebView2EngineFactory(ISchemeHandler schemeHandler, ILogger<WebView2Engine> engineLogger)
    {
        _schemeHandler = schemeHandler;
        _engineLogger = engineLogger;
    }

    /// <summary>
    /// The availability check runs on the calling thread before anything is dispatched. An
    /// unavailable engine therefore throws NotSupportedException directly from this call rather
    /// than returning a faulted task.
    /// </summary>
    public Task<IWebViewEngine> CreateEngineAsync(WebViewEngineConfiguration configuration)
    {
        if (!IsEngineAvailable(configuration.PreferredEngine))
        {
            throw new NotSupportedException($"Web view engine {configuration.PreferredEngine} is not available");
        }

        // InvokeAsync with an async lambda yields a task of a task, and Unwrap returns the inner
        // one. The result then completes only after initialization and handler registration have
        // finished, not when the lambda first awaits.
        return Application.Current.Dispatcher.InvokeAsync(async () =>
        {
            var engine = new WebView2Engine(_engineLogger);
            await engine.InitializeAsync(new WebViewConfiguration
            {
                UserDataFolder = configuration.UserDataFolder,
                DevToolsEnabled = configuration.DevToolsEnabled,
                UserAgent = configuration.UserAgent,
                JavaScriptEnabled = configuration.JavaScriptEnabled,
                WebSecurityEnabled = configuration.WebSecurityEnabled,
                MemoryLimitMB = configuration.MemoryLimitMB,
                RemoteDebuggingPort = configuration.RemoteDebuggingPort,
                EnableAcceleratedCompositing = configuration.EnableAcceleratedCompositing
            });
            // Handlers are registered after InitializeAsync completes, and all three schemes share
            // the one handler instance.
            foreach (var scheme in new[] { UIFacade.LocalSchemeProtocol, UIFacade.ServiceProtocol, UIFacade.LocalFileProtocol })
            {
                engine.RegisterSchemeHandler(scheme, _schemeHandler);
            }

            return (IWebViewEngine)engine;
        }).Task.Unwrap();
    }

    public WebViewEngineType[] GetAvailableEngines()
    {
        try
        {
            // A null or empty version string counts as no runtime, the same as the not-found
            // exception.
            return string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString())
                ? []
                : [WebViewEngineType.WebView2];
        }
        catch (WebView2RuntimeNotFoundException)
        {
            return [];
        }
    }

    /// <summary>
    /// Auto means WebView2 here.
    /// </summary>
    public bool IsEngineAvailable(WebViewEngineType engineType)
    {
        // Any other engine type is reported unavailable even when WebView2 is installed. Each call
        // probes the runtime again.
        return (engineType is WebViewEngineType.Auto or WebViewEngineType.WebView2) && GetAvailableEngines().Length > 0;
    }
}
