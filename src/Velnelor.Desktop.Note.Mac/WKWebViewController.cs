/*
 * Builds the web view that hosts the UI. A bridge object named "uiFacade", wrapping
 * JavascriptAdapterForMac, is injected as a user script. Page calls come back as prompt()
 * requests, which WKWebViewUIDelegate answers through that same object.
 * MacCustomWebkitSchemaHandler serves the local scheme, and the start page HTML comes from the
 * resource manager. Debug mode turns on developer tools and the context menu. WkWebViewComponent
 * rejects drops.
 */
using AppKit;
using Foundation;
using Velnelor.Desktop.Common.Communication.JsBridge;
using Velnelor.Desktop.Note.Core.Adapters;
using Velnelor.Desktop.Note.Core.Controllers;
using Velnelor.Desktop.Note.Core.UI;
using Velnelor.Desktop.Note.Mac.OSSpecific;
using System;
using WebKit;
using ObjCRuntime;

namespace Velnelor.Desktop.Note.Mac
{
    /// <summary>
    /// Rejects drags: entering reports no operation and performing returns false.
    /// </summary>
    public class WkWebViewComponent : WKWebView
    {
        public WkWebViewComponent(CoreGraphics.CGRect frame, WKWebViewConfiguration configuration):base(frame, configuration)
        {
        }

        [Export("draggingEntered:")]
        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            return NSDragOperation.None;
        }

        [Export("performDragOperation:")]
        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            //do nothing
            return false;
        }
    }

    public class WKWebViewController:NSViewController
	{
        public WKWebViewController()
        {
            var jsObj = new JavascriptAdapterForMac(AppDelegate.Container.ResolveInstance<IJavascriptAdapter>(), AppDelegate.Container.ResolveInstance<IDebugController>());

            var controller = new WKUserContentController();
            var obj = new JsBridgeObject<JavascriptAdapterForMac>(jsObj, "uiFacade");

            // Injecting at document start defines the bridge before page scripts run. The false
            // flag injects it into every frame, not only the main one.
            var script = new WKUserScript((NSString)obj.JsScript(), WKUserScriptInjectionTime.AtDocumentStart, false);
            controller.AddUserScript(script);

            var config = new WKWebViewConfiguration();
            config.UserContentController = controller;

            var prefs = new WKPreferences();


            var startPageString = AppDelegate.Container.ResolveInstance<IResourceManager>().HtmlStartPage;

            log4net.Config.XmlConfigurator.Configure();
            // The debug flag is read from a new DebugController, not the instance the container
            // gives the bridge.
            var debug = new DebugController();

            var debugStart = debug.IsDebugEnabled;
            if (debugStart)
            {
                prefs.JavaScriptCanOpenWindowsAutomatically = true;
                prefs.JavaScriptEnabled = true;
                // Sets WebKit's "developerExtrasEnabled" preference through key-value coding,
                // which enables the Web Inspector.
                prefs.SetValueForKey(NSObject.FromObject(true), (NSString)"developerExtrasEnabled");

                // Only the exact attribute text is replaced. Any other spelling of the handler
                // keeps the context menu blocked.
                startPageString = startPageString.Replace("oncontextmenu=\"return false;\"", "oncontextmenu=\"return true;\"");

            }

            config.Preferences = prefs;
            // Requests using ResourceManager.LocalSchemeProtocol go to the handler, which resolves
            // IResourceManager itself.
            config.SetUrlSchemeHandler(new MacCustomWebkitSchemaHandler(), ResourceManager.LocalSchemeProtocol);

            // This frame is a placeholder. MainWindowController resizes the view to the window's
            // content bounds.
            View = new WkWebViewComponent(new CoreGraphics.CGRect(10, 100, 500, 500), config);

            ((WKWebView)View).UIDelegate = new WKWebViewUIDelegate(obj);

           ((WKWebView)View).LoadHtmlString(startPageString, null);
               
        }
	}
    /// <summary>
    /// Holds the same bridge object whose script was injected, so prompt() calls reach the
    /// JavascriptAdapterForMac instance behind it.
    /// </summary>
    public class WKWebViewUIDelegate : WKUIDelegate
    {
        private JsBridgeObject<JavascriptAdapterForMac> _jsBridgeObj;
        public WKWebViewUIDelegate(JsBridgeObject<JavascriptAdapterForMac> jsBridgeObj)
        {
            _jsBridgeObj = jsBridgeObj;
        }

        /// <summary>
        /// The page calls native code through prompt(). A prompt the bridge cannot handle falls
        /// back to a null answer, as if the prompt were cancelled.
        /// </summary>
        public override void RunJavaScriptTextInputPanel(WKWebView webView, string prompt, string defaultText, WKFrameInfo frame, Action<string> completionHandler)
        {
            // The prompt text is handed to the bridge as the call. On success the bridge's result
            // string becomes prompt()'s return value in the page.
            var results = _jsBridgeObj.InvokeFromJS(prompt, out var success);
            if (success)
            {
                completionHandler(results);
            }
            else
	            completionHandler(null);
         }

    }

}
