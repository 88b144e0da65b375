/*
 * Navigation policy handler that allows every navigation action the web view asks about, without
 * checking it.
 */
using System;
using WebKit;

namespace Velnelor.Desktop.Mac.UI;

public class DebugNavigationDelegate : WKNavigationDelegate
{
    public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
    {
        decisionHandler(WKNavigationActionPolicy.Allow);
    }
}
