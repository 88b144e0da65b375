/*
 * Holds the Windows client's settings with built-in defaults. ClientId and RedirectUri resolve to
 * an optional override or a fallback, and the overrides can be written directly, through
 * ICommonConfiguration, or from registry values; their getters are private, so callers read only
 * the resolved values.
 */
using System;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Core.Browser;

namespace Velnelor.Desktop.Win.UI.Configuration;

public class WindowsConfiguration : IWindowsConfiguration, ICommonConfiguration
{
    public WebViewEngineType? PreferredWebViewEngine { get; set; } = WebViewEngineType.Auto;
    public bool EnableWebView2 { get; set; } = true;
    public string WebViewUserDataFolder { get; set; }

    public string TopLevelDomain { get; set; } = "teamspace.example";
    public string? OverrideClientId { private get; set; }
    /// <summary>
    /// A null override gives the fallback; an empty string set directly is returned as is.
    /// </summary>
    public string ClientId => OverrideClientId ?? "default-client-id";
    public string? OverrideRedirectUri { private get; set; }
    public string RedirectUri => OverrideRedirectUri ?? "http://localhost:8080/callback";

    public string AnalyticsKey { get; set; } = "default-analytics-key";
    public int PreOpenDelayMs { get; set; } = 500;
    public int ClientTimeoutForUploadDownloadOfFile { get; set; } = 30000;
    public int PingTimeoutMs { get; set; } = 5000;
    public string PingUri { get; set; } = "https://ping.example/ping";
    public string AnalyticsHost { get; set; }

    public string? SsoIdpString { get; set; }

    public bool AnalyticsEnabled { get; set; }
    public bool ShowDevTools { get; set; }
    public bool IsMac { get; }

    /// <summary>
    /// These explicit setters write the same override properties.
    /// </summary>
    string ICommonConfiguration.OverrideClientId { set => OverrideClientId = value; }
    string ICommonConfiguration.OverrideRedirectUri { set => OverrideRedirectUri = value; }

    public void SetClientIdOverrideIfPresentInRegistry(ApplicationTypes appType, IRegistryReader regReader)
    {
        // If the second read throws, the ClientId override already applied is kept and no
        // exception escapes.
        try
        {
            // A null reader yields null, leaving both overrides unchanged.
            var registryClientId = regReader?.GetValue(appType, "ClientId");
            if (!string.IsNullOrEmpty(registryClientId))
            {
                OverrideClientId = registryClientId;
            }

            var registryRedirectUri = regReader?.GetValue(appType, "RedirectUri");
            if (!string.IsNullOrEmpty(registryRedirectUri))
            {
                OverrideRedirectUri = registryRedirectUri;
            }
        }
        catch (Exception)
        {
        }
    }
}
