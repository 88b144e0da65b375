/*
 * Builds the main web view and its configuration. It injects scripts that forward console errors
 * and expose the uiFacade bridge, and it turns on the inspector and the context menu only in
 * debug. It also registers handlers for the two local URL schemes and attaches the drag-aware view
 * with its UI and navigation delegates.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Velnelor.Desktop.Common.Communication.JsBridge;
using Velnelor.Desktop.Core.Adapters;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI;
using Microsoft.Extensions.Logging;
using WebKit;

namespace Velnelor.Desktop.Mac.UI;

public class WKWebViewController : NSViewController
{
    public WKWebViewController()
    {
        var isDebugEnabled = false;
        // Format string with doubled braces. After string.Format it sets the body's oncontextmenu
        // to return true or false, and false suppresses the context menu outside debug.
        var forceJavascriptDebugEnabledTag = @"(function() {{ document.body.setAttribute('oncontextmenu', 'return {0};')}})();";

        var config = new WKUserContentController();
        var jsLogger = ModernDesktopContainer.ResolveInstance<Microsoft.Extensions.Logging.ILogger<JsBridgeObject<JavascriptAdapterForMac>>>();
        var jsBridgeObject = new JsBridgeObject<JavascriptAdapterForMac>(new JavascriptAdapterForMac(), "uiFacade", jsLogger);
        var jsInterfacJson = jsBridgeObject.JsScript();

        // Replaces console.error, console.warn and window.onerror so each one still logs normally
        // and also calls prompt with a JSON array of doLog and the message. In WKWebView, prompt
        // is delivered to the UI delegate, which here is built with the bridge object.
        var jsErrorLoggingScript = @"
                (function() {
                    var originalError = console.error;
                    var originalWarn = console.warn;
                    var originalLog = console.log;
                    console.error = function() {
                        originalError.apply(console, arguments);
                        prompt(JSON.stringify(['doLog', 'ERROR: ' + Array.prototype.slice.call(arguments).join(' ')]));
                    };
                    console.warn = function() {
                        originalWarn.apply(console, arguments);
                        prompt(JSON.stringify(['doLog', 'WARN: ' + Array.prototype.slice.call(arguments).join(' ')]));
                    };
                    window.onerror = function(msg, url, line) {
                        prompt(JSON.stringify(['doLog', 'JSERROR: ' + msg + ' at ' + url + ':' + line]));
                    };
                })();
            ";

        // The logging code comes first so it is in place before the bridge script runs. The script
        // is injected at document start into every frame, as set by the final false argument.
        var uiFacadeUserScript = new WKUserScript(new NSString(jsErrorLoggingScript + jsInterfacJson), WKUserScriptInjectionTime.AtDocumentStart, false);
        config.AddUserScript(uiFacadeUserScript);


        var javascriptAdapter = ModernDesktopContainer.ResolveInstance<IJavascriptAdaptor>();
        var prefs = new WKPreferences();
        prefs.JavaScriptCanOpenWindowsAutomatically = true;
        if (javascriptAdapter.IsDebug())
        {
            // Setting developerExtrasEnabled by key enables the Web Inspector.
            prefs.SetValueForKey(FromObject(true), new NSString("developerExtrasEnabled"));
            isDebugEnabled = true;
        }
        // Injected at document end because document.body must exist before the attribute can be
        // set.
        config.AddUserScript(new WKUserScript(new NSString(string.Format(forceJavascriptDebugEnabledTag,
            isDebugEnabled ? "true" : "false")), WKUserScriptInjectionTime.AtDocumentEnd, false));

        var webConfig = new WKWebViewConfiguration
        {
            UserContentController = config,
            Preferences = prefs,
            DefaultWebpagePreferences = new WKWebpagePreferences
            {
                AllowsContentJavaScript = true
            }
        };
        webConfig.SetUrlSchemeHandler(new MacCustomWebkitSchemaHandler(), UIFacade.LocalSchemeProtocol);
        webConfig.SetUrlSchemeHandler(new MacLocalFileSchemaHandler(), UIFacade.LocalFileProtocol);

        // WKWebViewComponent adds file drag handling on top of WKWebView; the cast below relies on
        // View being that instance.
        View = new WKWebViewComponent(new CGRect(0, 24, 550, 591), webConfig);
        var webview = (WKWebView)View;
        webview.UIDelegate = new WKWebViewUIDelegate(jsBridgeObject);
        webview.NavigationDelegate = new DebugNavigationDelegate();
    }
}
