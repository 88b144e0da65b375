/*
 * Routes JavaScript prompt() calls from the web view into the JS bridge. The prompt text is handed
 * to the bridge, and if the bridge handles it, the bridge's return value becomes the result of
 * prompt().
 */
using Foundation;
using Velnelor.Desktop.Common.Communication.JsBridge;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;
using ObjCRuntime;
using WebKit;

namespace Velnelor.Desktop.Mac.UI;

public class WKWebViewUIDelegate : WKUIDelegate
{
    private JsBridgeObject<JavascriptAdapterForMac> _jsBridgeObj;
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<WKWebViewUIDelegate>();

    public WKWebViewUIDelegate(JsBridgeObject<JavascriptAdapterForMac> jsBridgeObj)
    {
        _jsBridgeObj = jsBridgeObj;
    }


    [Export("webView:runJavaScriptTextInputPanelWithPrompt:defaultText:initiatedByFrame:completionHandler:", ArgumentSemantic.Copy)]
    public override void RunJavaScriptTextInputPanel(WKWebView webView, string prompt, string defaultText,
        WKFrameInfo frame,
        Action<string> completionHandler)
    {
        try
        {
            var returnVal = _jsBridgeObj.InvokeFromJS(prompt, out var handled);
            if (handled)
                completionHandler(returnVal);
            else
                base.RunJavaScriptTextInputPanel(webView, prompt, defaultText, frame, completionHandler);
        }
        catch (Exception e)
        {
            _log.LogError(e, "Error invoking JS bridge from RunJavaScriptTextInputPanel");
            // The completion handler is still called, with null, so the page's prompt() call
            // returns instead of staying pending.
            completionHandler(null);
        }
    }
}
