/*
 * Receives string messages posted from page script, parses each one as a bridge call and runs it
 * through BridgeDispatcher. When the call carries a callback id, it reports the outcome back by
 * evaluating window.velnelorBridge.dispatchCallback in the same web view. Messages with an empty
 * body, JSON that yields null or no method name are dropped without logging.
 */
using Foundation;
using Velnelor.Desktop.Common.Communication.JsBridge;
using Velnelor.Desktop.Common.Json;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using WebKit;

namespace Velnelor.Desktop.Mac.UI.Browser;

internal class JavaScriptObjectMessageHandler : NSObject, IWKScriptMessageHandler
{
    private readonly string _objectName;
    private readonly BridgeDispatcher _dispatcher;
    private readonly WKWebView _webView;
    private readonly ILogger _logger;

    public JavaScriptObjectMessageHandler(
        string objectName,
        BridgeDispatcher dispatcher,
        WKWebView webView,
        ILogger logger)
    {
        _objectName = objectName;
        _dispatcher = dispatcher;
        _webView = webView;
        _logger = logger;
    }

    [Export("userContentController:didReceiveScriptMessage:")]
    public void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
    {
        var body = message.Body?.ToString();
        if (string.IsNullOrEmpty(body)) return;

        _logger.LogTrace("Received WKWebView message for {ObjectName}: {Body}", _objectName, body);

        var msg = JsonHelper.Deserialize<JsBridgeMessage>(body);
        if (msg == null || string.IsNullOrEmpty(msg.MethodName)) return;

        // The call is not awaited. This continuation runs only when the task faults, and it logs
        // the exception so the failure is not lost.
        _ = ProcessCallAsync(msg).ContinueWith(
            t => _logger.LogError(t.Exception, "Unhandled exception in bridge call '{MethodName}'", msg.MethodName),
            TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
    }

    private async Task ProcessCallAsync(JsBridgeMessage msg)
    {
        var result = await _dispatcher.DispatchAsync(msg.MethodName, msg.Parameters);

        // Calls without a callback id get no reply, and the dispatch result is discarded.
        if (string.IsNullOrEmpty(msg.CallbackId)) return;

        var payload = new
        {
            callbackId = msg.CallbackId,
            success = result.IsSuccess,
            result = result.Value,
            error = result.ErrorMessage
        };

        var json = JsonHelper.Serialize(payload);
        // The serialized JSON is placed directly as the script argument. With a null completion
        // handler, errors from the script are not reported here.
        _webView.EvaluateJavaScript($"window.velnelorBridge.dispatchCallback({json})", null);
    }
}
