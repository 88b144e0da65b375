/*
 * Implements IWebViewEngineFactory with no engines: CreateEngineAsync always throws
 * PlatformNotSupportedException, GetAvailableEngines returns an empty array and IsEngineAvailable
 * returns false for every type. The constructor rejects a null logger or service provider with
 * ArgumentNullException.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Browser;

/// <summary>
/// Core-level factory for creating platform-specific WebView engines.
/// Platform-specific implementations are registered via DI from the desktop UI project.
/// </summary>
public class WebViewEngineFactory : IWebViewEngineFactory
{
    private readonly ILogger<WebViewEngineFactory> _logger;
    private readonly IServiceProvider _serviceProvider;

    public WebViewEngineFactory(
        ILogger<WebViewEngineFactory> logger,
        IServiceProvider serviceProvider)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
    }

    public Task<IWebViewEngine> CreateEngineAsync(WebViewEngineConfiguration configuration)
    {
        // The method is not async, so the exception is thrown at the call itself rather than
        // stored in a faulted task, and callers see it before any await.
        throw new PlatformNotSupportedException(
            "No web view engine is registered for the current platform. " +
            "Register a platform-specific IWebViewEngineFactory in the platform container.");
    }

    public WebViewEngineType[] GetAvailableEngines()
    {
        return Array.Empty<WebViewEngineType>();
    }

    public bool IsEngineAvailable(WebViewEngineType engineType)
    {
        return false;
    }
}
