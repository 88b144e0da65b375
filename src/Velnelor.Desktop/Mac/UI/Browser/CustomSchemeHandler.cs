/*
 * Serves requests for a custom URL scheme inside a WKWebView by passing each one to an
 * ISchemeHandler on a background task and returning its result to WebKit. StartUrlSchemeTask
 * registers the task's native handle with a fresh token object, and StopUrlSchemeTask removes that
 * entry. The background work calls back into the task only if its token is still the registered
 * one, checked under the same lock. As a result, a stopped task, or one whose handle has since
 * been registered again, never gets a response or an error.
 */
using Foundation;
using Velnelor.Desktop.Core.Browser;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WebKit;

namespace Velnelor.Desktop.Mac.UI.Browser;

internal class CustomSchemeHandler : NSObject, IWKUrlSchemeHandler
{
    private readonly string _scheme;
    private readonly ISchemeHandler _handler;
    private readonly ILogger _logger;
    /// <summary>
    /// Maps a native task handle to the token of the one run that may still answer it. Every access
    /// locks the dictionary itself.
    /// </summary>
    private readonly Dictionary<IntPtr, object> _activeTasks = new Dictionary<IntPtr, object>();

    public CustomSchemeHandler(string scheme, ISchemeHandler handler, ILogger logger)
    {
        _scheme = scheme;
        _handler = handler;
        _logger = logger;
    }

    [Export("webView:startURLSchemeTask:")]
    public void StartUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask)
    {
        IntPtr taskHandle = urlSchemeTask.Handle;
        // A new token on each start means a reused handle overwrites the entry, so the earlier
        // run's IsActive check then fails.
        var token = new object();
        lock (_activeTasks)
        {
            _activeTasks[taskHandle] = token;
        }
        Task.Run(async () =>
        {
            try
            {
                // Headers are always empty and PostData always null, so the handler sees only the
                // URL and the method.
                var request = new SchemeHandlerRequest
                {
                    Url = urlSchemeTask.Request.Url.AbsoluteString,
                    Method = urlSchemeTask.Request.HttpMethod,
                    Headers = Array.Empty<string>(),
                    PostData = null
                };

                var response = await _handler.HandleAsync(request);

                // When there is no content, an empty body is still sent so the task is finished
                // normally.
                var contentBytes = Array.Empty<byte>();
                if (response.Content != null)
                {
                    using var memoryStream = new System.IO.MemoryStream();
                    await response.Content.CopyToAsync(memoryStream);
                    contentBytes = memoryStream.ToArray();
                }

                // Content-Type is the only header set. It falls back to text/html when the handler
                // returns none.
                var nsResponse = new NSHttpUrlResponse(
                    urlSchemeTask.Request.Url,
                    response.StatusCode,
                    "HTTP/1.1",
                    NSDictionary.FromObjectAndKey(
                        new NSString(response.ContentType ?? "text/html"),
                        new NSString("Content-Type"))
                );

                // Response, data and finish are sent inside the lock, so a concurrent stop cannot
                // remove the task partway through.
                lock (_activeTasks)
                {
                    if (!IsActive(taskHandle, token))
                        return;
                    urlSchemeTask.DidReceiveResponse(nsResponse);
                    urlSchemeTask.DidReceiveData(NSData.FromArray(contentBytes));
                    urlSchemeTask.DidFinish();
                    _activeTasks.Remove(taskHandle);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error handling custom scheme: {Scheme}", _scheme);
                lock (_activeTasks)
                {
                    if (!IsActive(taskHandle, token))
                        return;
                    _activeTasks.Remove(taskHandle);
                    urlSchemeTask.DidFailWithError(NSError.FromDomain(new NSString("CustomSchemeHandler"), -1, null));
                }
            }
        });
    }

    [Export("webView:stopURLSchemeTask:")]
    public void StopUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask)
    {
        lock (_activeTasks)
        {
            _activeTasks.Remove(urlSchemeTask.Handle);
        }
    }

    /// <summary>
    /// Does not lock; both callers already hold the _activeTasks lock.
    /// </summary>
    private bool IsActive(IntPtr handle, object token)
    {
        return _activeTasks.TryGetValue(handle, out var current) && ReferenceEquals(current, token);
    }
}
