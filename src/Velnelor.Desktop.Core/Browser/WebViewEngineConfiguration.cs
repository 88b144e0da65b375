/*
 * Holds the same settings and defaults as WebViewConfiguration, plus the preferred engine type and
 * EnableFallback, which defaults to true. WebViewEngineFactory.CreateEngineAsync takes it as its
 * argument.
 */
namespace Velnelor.Desktop.Core.Browser;

public class WebViewEngineConfiguration
{
    public WebViewEngineType PreferredEngine { get; set; }
    public bool EnableFallback { get; set; } = true;
    public string? UserDataFolder { get; set; }
    public bool DevToolsEnabled { get; set; }
    public string? UserAgent { get; set; }
    public bool JavaScriptEnabled { get; set; } = true;
    public bool WebSecurityEnabled { get; set; } = true;
    public int MemoryLimitMB { get; set; }
    public int RemoteDebuggingPort { get; set; }
    public bool EnableAcceleratedCompositing { get; set; } = true;
}
