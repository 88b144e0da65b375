/*
 * Auto is the zero value, so a default WebViewEngineType means Auto.
 */
namespace Velnelor.Desktop.Core.Browser;

public enum WebViewEngineType
{
    Auto,
    WebView2,
    WKWebView
}
