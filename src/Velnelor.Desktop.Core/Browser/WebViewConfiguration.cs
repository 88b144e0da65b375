/*
 * Settings for a single web view. JavaScript, web security and accelerated compositing default on
 * and dev tools off. The memory limit and debugging port default to 0 and the strings to null.
 */
namespace Velnelor.Desktop.Core.Browser;

public class WebViewConfiguration
{
    public string? UserDataFolder { get; set; }
    public bool DevToolsEnabled { get; set; }
    public string? UserAgent { get; set; }
    public bool JavaScriptEnabled { get; set; } = true;
    public bool WebSecurityEnabled { get; set; } = true;
    public int MemoryLimitMB { get; set; }
    public int RemoteDebuggingPort { get; set; }
    public bool EnableAcceleratedCompositing { get; set; } = true;
}
