/*
 * Declares settings shared across client variants: identity and redirect values, domain,
 * analytics, developer tools, timeouts and the connectivity check. ClientId and RedirectUri are
 * read-only, and each has a matching set-only Override property for replacing it.
 */
namespace Velnelor.Desktop.Common.Configuration
{
    public interface ICommonConfiguration
    {
        string OverrideClientId { set; }
        string ClientId { get; }
        string OverrideRedirectUri { set; }
        string RedirectUri { get; }
        string TopLevelDomain { get; }
        string SsoIdpString { get; set; }
        string AnalyticsKey { get; }
        bool AnalyticsEnabled { get; set; }
        bool ShowDevTools { get; set; }
        int PreOpenDelayMs { get; set; }
        bool IsMac { get; }
        int ClientTimeoutForUploadDownloadOfFile { get; set; }
        int PingTimeoutMs { get; set; }
        /// <summary>
        /// Base address of the connectivity check; a two-digit suffix 01 to 10 is appended.
        /// </summary>
        string PingUri { get; }
        string AnalyticsHost { get; }

        /// <summary>
        /// Takes both the application type and a reader, which is what IRegistryReader.GetValue
        /// needs for the lookup.
        /// </summary>
        void SetClientIdOverrideIfPresentInRegistry(ApplicationTypes appType, IRegistryReader regReader);
    }
}
