using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Velnelor.Desktop.Core.Browser;
using Velnelor.Desktop.Core.UI;

namespace Velnelor.Desktop.Win.UI.Browser;

/// <summary>
/// IWebViewEngine over the WPF WebView2 control (WebViewControl). Make and use it on the UI thread.
/// InitializeAsync creates the browser environment, with the pages' custom schemes registered, and
/// starts the control's set-up. The control completes it only once it sits in a shown window, so
/// every call that needs the browser waits for that.
/// </summary>
public class WebView2Engine : IWebViewEngine
{
    private readonly WebView2 _webView = new();
    private readonly ILogger _logger;
    private readonly Dictionary<string, ISchemeHandler> _schemeHandlers = new(StringComparer.OrdinalIgnoreCase);
    private readonly Stopwatch _navigationTimer = new();
    private CoreWebView2Environment? _environment;
    private Task _browserReady = Task.CompletedTask;
    private int _loadCount;
    private double _totalLoadMilliseconds;

    public WebView2Engine(ILogger<WebView2Engine> logger)
    {
        _logger = logger;
    }

    public string EngineName => "WebView2";

    public string EngineVersion => _environment?.BrowserVersionString ?? "Unknown";

    public bool IsInitialized => _webView.CoreWebView2 != null;

    public object WebViewControl => _webView;

    public event EventHandler<NavigationEventArgs>? NavigationCompleted;

    public event EventHandler<ScriptExceptionEventArgs>? ScriptException;

    public event EventHandler<ConsoleMessageEventArgs>? ConsoleMessage;

    /// <summary>
    /// Custom schemes must be registered when the environment is created: the pages' local: and
    /// service: (local://app/index.html) and the local-file scheme (App sets
    /// UIFacade.LocalFileProtocol before this runs), whose addresses are the scheme and an escaped
    /// path (getfile://C%3A%5C…), so without a host. With no user data folder configured, the
    /// browser data goes under the user's local application data, not beside the program.
    /// </summary>
    public async Task<bool> InitializeAsync(WebViewConfiguration configuration)
    {
        var registrations = new[] { UIFacade.LocalSchemeProtocol, UIFacade.ServiceProtocol, UIFacade.LocalFileProtocol }
            .Select(scheme => new CoreWebView2CustomSchemeRegistration(scheme)
            {
                TreatAsSecure = true,
                HasAuthorityComponent = scheme != UIFacade.LocalFileProtocol
            })
            .ToList();
        var options = new CoreWebView2EnvironmentOptions(null, null, null, false, registrations);
        var userDataFolder = string.IsNullOrEmpty(configuration.UserDataFolder)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Velnelor", "WebView2")
            : configuration.UserDataFolder;

        _environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder, options);
        _browserReady = SetUpBrowserAsync(configuration);
        _logger.LogInformation("WebView2 environment created, browser {Version}", EngineVersion);
        return true;
    }

    /// <summary>
    /// Completes when the page has loaded (or failed to).
    /// </summary>
    public async Task NavigateToAsync(string url)
    {
        await _browserReady;
        var completed = new TaskCompletionSource();
        void OnCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            _webView.CoreWebView2.NavigationCompleted -= OnCompleted;
            completed.TrySetResult();
        }

        _webView.CoreWebView2.NavigationCompleted += OnCompleted;
        _webView.CoreWebView2.Navigate(url);
        await completed.Task;
    }

    /// <summary>
    /// The script's result arrives as JSON ("null" for undefined) and is read as T. A script that
    /// fails to run is reported through ScriptException and rethrown.
    /// </summary>
    public async Task<T> ExecuteScriptAsync<T>(string script)
    {
        await _browserReady;
        string json;
        try
        {
            json = await _webView.CoreWebView2.ExecuteScriptAsync(script);
        }
        catch (Exception ex)
        {
            ScriptException?.Invoke(this, new ScriptExceptionEventArgs { Script = script, Exception = ex, ErrorMessage = ex.Message });
            throw;
        }

        return JsonSerializer.Deserialize<T>(json)!;
    }

    /// <summary>
    /// The page reaches the object as chrome.webview.hostObjects.&lt;objectName&gt;; only its COM
    /// visible members are callable.
    /// </summary>
    public async Task RegisterJavaScriptObjectAsync(string objectName, object instance)
    {
        await _browserReady;
        _webView.CoreWebView2.AddHostObjectToScript(objectName, instance);
    }

    /// <summary>
    /// Requests for scheme:… are answered by the handler. Registering before the browser is ready
    /// is fine: the filters are added once it is.
    /// </summary>
    public void RegisterSchemeHandler(string scheme, ISchemeHandler handler)
    {
        _schemeHandlers[scheme] = handler;
        if (IsInitialized)
        {
            AddRequestFilter(scheme);
        }
    }

    /// <summary>
    /// The browser process's working set, or 0 before the browser runs.
    /// </summary>
    public long GetMemoryUsage()
    {
        return IsInitialized ? Process.GetProcessById((int)_webView.CoreWebView2.BrowserProcessId).WorkingSet64 : 0;
    }

    public WebViewPerformanceMetrics GetPerformanceMetrics()
    {
        return new WebViewPerformanceMetrics
        {
            MemoryUsage = GetMemoryUsage(),
            AverageLoadTime = _loadCount == 0 ? 0 : _totalLoadMilliseconds / _loadCount,
            LastUpdated = DateTime.Now
        };
    }

    public void Dispose()
    {
        _webView.Dispose();
    }

    private async Task SetUpBrowserAsync(WebViewConfiguration configuration)
    {
        await _webView.EnsureCoreWebView2Async(_environment);
        var browser = _webView.CoreWebView2;
        browser.Settings.AreDevToolsEnabled = configuration.DevToolsEnabled;
        browser.Settings.AreDefaultContextMenusEnabled = configuration.DevToolsEnabled;
        browser.Settings.IsScriptEnabled = configuration.JavaScriptEnabled;
        if (!string.IsNullOrEmpty(configuration.UserAgent))
        {
            browser.Settings.UserAgent = configuration.UserAgent;
        }
        // Dropped files go to the main window's drop target, not to the page.
        _webView.AllowExternalDrop = false;

        browser.NavigationStarting += (_, _) => _navigationTimer.Restart();
        browser.NavigationCompleted += OnNavigationCompleted;
        browser.WebResourceRequested += OnWebResourceRequested;
        foreach (var scheme in _schemeHandlers.Keys)
        {
            AddRequestFilter(scheme);
        }

        // The page's console output and uncaught errors come through the DevTools protocol.
        browser.GetDevToolsProtocolEventReceiver("Runtime.consoleAPICalled").DevToolsProtocolEventReceived += OnConsoleApiCalled;
        browser.GetDevToolsProtocolEventReceiver("Runtime.exceptionThrown").DevToolsProtocolEventReceived += OnExceptionThrown;
        await browser.CallDevToolsProtocolMethodAsync("Runtime.enable", "{}");
        _logger.LogInformation("WebView2 browser ready");
    }

    private void AddRequestFilter(string scheme)
    {
        _webView.CoreWebView2.AddWebResourceRequestedFilter($"{scheme}:*", CoreWebView2WebResourceContext.All);
    }

    private void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        var loadTime = _navigationTimer.Elapsed;
        _loadCount++;
        _totalLoadMilliseconds += loadTime.TotalMilliseconds;
        NavigationCompleted?.Invoke(this, new NavigationEventArgs
        {
            Url = _webView.CoreWebView2.Source,
            IsSuccessful = e.IsSuccess,
            ErrorMessage = e.IsSuccess ? null : e.WebErrorStatus.ToString(),
            LoadTime = loadTime
        });
    }

    private async void OnWebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        // Read from the text: a local-file address is no valid System.Uri.
        if (!_schemeHandlers.TryGetValue(e.Request.Uri.Split(':')[0], out var handler))
        {
            return;
        }

        // The deferral keeps the request open while the handler works.
        var deferral = e.GetDeferral();
        try
        {
            var response = await handler.HandleAsync(new SchemeHandlerRequest { Url = e.Request.Uri, Method = e.Request.Method });
            e.Response = _environment!.CreateWebResourceResponse(response.Content, response.StatusCode,
                response.StatusCode == 200 ? "OK" : "Error", $"Content-Type: {response.ContentType}");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Scheme handler failed for {Url}", e.Request.Uri);
        }
        finally
        {
            deferral.Complete();
        }
    }

    private void OnConsoleApiCalled(object? sender, CoreWebView2DevToolsProtocolEventReceivedEventArgs e)
    {
        using var json = JsonDocument.Parse(e.ParameterObjectAsJson);
        var root = json.RootElement;
        var message = string.Join(" ", root.GetProperty("args").EnumerateArray().Select(argument =>
            argument.TryGetProperty("value", out var value) ? value.ToString()
            : argument.TryGetProperty("description", out var description) ? description.GetString()
            : argument.GetProperty("type").GetString()));

        var args = new ConsoleMessageEventArgs { Level = root.GetProperty("type").GetString(), Message = message };
        if (root.TryGetProperty("stackTrace", out var stackTrace) && stackTrace.GetProperty("callFrames").GetArrayLength() > 0)
        {
            var frame = stackTrace.GetProperty("callFrames")[0];
            args.Source = frame.GetProperty("url").GetString();
            args.Line = frame.GetProperty("lineNumber").GetInt32() + 1;
        }
        ConsoleMessage?.Invoke(this, args);
    }

    private void OnExceptionThrown(object? sender, CoreWebView2DevToolsProtocolEventReceivedEventArgs e)
    {
        using var json = JsonDocument.Parse(e.ParameterObjectAsJson);
        var details = json.RootElement.GetProperty("exceptionDetails");
        var message = details.TryGetProperty("exception", out var exception) && exception.TryGetProperty("description", out var description)
            ? description.GetString()
            : details.GetProperty("text").GetString();
        var source = details.TryGetProperty("url", out var url) ? url.GetString() : null;

        ScriptException?.Invoke(this, new ScriptExceptionEventArgs
        {
            Script = source,
            ErrorMessage = message,
            Exception = new Exception(message)
        });
    }
}
