using System;
using AppKit;
using Foundation;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Adapters;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Mac.UI.Views;
using Microsoft.Extensions.Logging;
using WebKit;

namespace Velnelor.Desktop.Mac.UI
{
    public class uiWindowController : NSWindowController
    {
        private JavascriptAdapterForMac _javascriptAdaptorMacShim;
        private IJavascriptAdaptor _javascriptAdapter;
        private IUIFacade? _uiFacade;
        private WKWebView wkWebView;
        private readonly ILogger _logger = VelnelorDesktopLogger.GetALog<uiWindowController>();
        public uiWindowController() : base(VelnelorWindowFactory.CreateMainWindow())
        {
            Initialize();

        }

        /// <summary>
        /// Order matters: LoadView assigns wkWebView, so it must run before LoadRequest. The
        /// embedded resources are loaded before the first page request is sent.
        /// </summary>
        private void Initialize()
        {
            _uiFacade = ModernDesktopContainer.ResolveInstance<IUIFacade>();
            _uiFacade.LoadEmbeddedResources();
            LoadView();
            var url = "local://app/dist/index.html";
            var webUrl = new NSUrl(url);
            var request = new NSUrlRequest(webUrl);
            wkWebView.LoadRequest(request);
            Window.Delegate = new CustomWindowDelegate();
            _logger.LogInformation("Showing loading page");
        }

        /// <summary>
        /// The cast throws if the base window is of another type, and gives null if there is no
        /// window.
        /// </summary>
        public new uiWindow? Window => (uiWindow)base.Window;

        public void LoadView()
        {
            WKWebViewController viewController = new WKWebViewController();
            // The controller's view is used as the WebKit view, installed as the window's content
            // and sized to its content bounds.
            wkWebView = (WKWebView)viewController.View;
            Window.ContentView = wkWebView;
            Window.ContentViewController = viewController;
            viewController.View.Frame = Window.ContentView.Bounds;
        }

        public void ExecuteJavaScript(string script)
        {
            // The script runs on the main thread, so callers on other threads can use this; with a
            // null completion handler, any result or script error is dropped.
            InvokeOnMainThread(() =>
            {
                wkWebView.EvaluateJavaScript(new NSString(script), null);
            });
        }

        public void LoadMainPage()
        {
            _logger.LogInformation("Redirecting to main page");
            var url = "local://app/dist/index.html";
            wkWebView.LoadRequest(new NSUrlRequest(new NSUrl(url)));
        }
    }
}
