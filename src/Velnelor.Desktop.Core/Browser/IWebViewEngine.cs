/*
 * Disposable contract for a web view engine. InitializeAsync takes a configuration; after that the
 * engine can navigate, run typed scripts, register script objects and scheme handlers, and report
 * memory and performance data. Events carry navigation, script errors and console output.
 */
using System;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Browser;

public interface IWebViewEngine : IDisposable
{
    string EngineName { get; }
    
    string EngineVersion { get; }
    
    bool IsInitialized { get; }
    
    /// <summary>
    /// The control is typed as object, so callers must cast it to the concrete control type.
    /// </summary>
    object WebViewControl { get; }
    
    Task<bool> InitializeAsync(WebViewConfiguration configuration);
    
    Task NavigateToAsync(string url);
    
    Task<T> ExecuteScriptAsync<T>(string script);
    
    Task RegisterJavaScriptObjectAsync(string objectName, object instance);
    
    void RegisterSchemeHandler(string scheme, ISchemeHandler handler);
    
    long GetMemoryUsage();
    
    WebViewPerformanceMetrics GetPerformanceMetrics();
    
    event EventHandler<NavigationEventArgs> NavigationCompleted;
    
    event EventHandler<ScriptExceptionEventArgs> ScriptException;
    
    event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
}
