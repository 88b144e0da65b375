/*
 * Windows settings added to the common configuration: optional preferred web view engine, WebView2
 * switch, user data folder.
 */
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Core.Browser;

namespace Velnelor.Desktop.Win.UI.Configuration;

public interface IWindowsConfiguration : ICommonConfiguration
{
    WebViewEngineType? PreferredWebViewEngine { get; set; }
    bool EnableWebView2 { get; set; }
    string WebViewUserDataFolder { get; set; }
}
