/*
 * Decides for each navigation in a WebKit view whether it loads in place or goes to the system
 * browser. Navigations of type Other, and any file or about URL, load in the view. A user-clicked
 * link to anything else opens in the default browser and is cancelled in the view. Every other
 * navigation loads.
 */
using AppKit;
using Foundation;
using WebKit;

namespace Velnelor.Desktop.Mac.UI
{
    internal class AboutNavigationDelegate : WKNavigationDelegate
    {
        public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction,
            Action<WKNavigationActionPolicy> decisionHandler)
        {
            var url = navigationAction.Request.Url;

            // Allow internal navigations (initial load, about:blank, file:// resources)
            var isInternal = navigationAction.NavigationType == WKNavigationType.Other
                || url?.Scheme == "file"
                || url?.Scheme == "about";

            // This check runs first, so a clicked link to a file or about URL stays in the view.
            if (isInternal)
            {
                decisionHandler(WKNavigationActionPolicy.Allow);
            }
            else if (navigationAction.NavigationType == WKNavigationType.LinkActivated && url != null)
            {
                // External link clicked by user — open in system browser
                NSWorkspace.SharedWorkspace.OpenUrl(url);
                decisionHandler(WKNavigationActionPolicy.Cancel);
            }
            else
            {
                // Allow everything else (form submissions, etc.)
                decisionHandler(WKNavigationActionPolicy.Allow);
            }
        }
    }
}
