/*
 * Reads per-application settings once, in the constructor, by asking the injected config provider
 * for each key under the application and platform that a subclass supplies through the two virtual
 * properties. ClientId and RedirectUri return an override when it is non-blank and otherwise the
 * loaded value. The overrides can be filled from a registry reader after construction through
 * SetClientIdOverrideIfPresentInRegistry. A few values are fixed in code rather than read, and the
 * platform actually running is detected separately for IsMac.
 */
using System.Configuration;

namespace Velnelor.Desktop.Common.Configuration
{
    public abstract class CommonConfiguration : ICommonConfiguration
    {
        /// <summary>
        /// Used when the PreOpenDelayMs key is missing or is not an integer.
        /// </summary>
        private const int DefaultPreOpenDelayMs = 2500;

        /// <summary>
        /// Has no public getter and is read only through ClientId; null, empty or whitespace counts
        /// as "no override".
        /// </summary>
        public string OverrideClientId { private get; set; } = string.Empty;
        private string _clientId = string.Empty;
        

        public string OverrideRedirectUri { private get; set; } = string.Empty;
        private string _redirectUri = string.Empty;

        public string TopLevelDomain { get; internal set; } = string.Empty;

        public string SsoIdpString { get; set; } = string.Empty;

        protected readonly IConfigProvider ConfigProvider;
        public string AnalyticsKey { get; private set; } = string.Empty;

        protected CommonConfiguration(IConfigProvider configProvider)
        {
            ConfigProvider = configProvider;
            // Runs in the base constructor, so the subclass overrides of Application and
            // ApplicationPlatformTypes are called before the subclass constructor body runs and
            // must not depend on state set there.
            LoadValuesFromConfiguration();
        }

        /// <summary>
        /// The base getter throws, and every GetKey call during loading reads it, so a subclass
        /// that does not override this property fails construction.
        /// </summary>
        protected virtual ApplicationTypes Application
        {
            get { throw new ConfigurationErrorsException("Application is not configured correctly"); }
        }

        protected virtual PlatformTypes ApplicationPlatformTypes
        {
            get { throw new ConfigurationErrorsException("Application platform is not configured correctly"); }
        }

        public string ClientId
        {
            // An override of "   " is blank, so the value loaded from configuration is returned
            // instead.
            get { return string.IsNullOrWhiteSpace(OverrideClientId) ? _clientId : OverrideClientId; }
            private set { _clientId = value; }
        }

        public string RedirectUri
        {
            get { return string.IsNullOrWhiteSpace(OverrideRedirectUri) ? _redirectUri : OverrideRedirectUri;  }
            private set { _redirectUri = value; }
        }

        public bool AnalyticsEnabled { get; set; }

        public bool ShowDevTools { get; set; }
        
        public int PreOpenDelayMs { get; set; }
        public int ClientTimeoutForUploadDownloadOfFile { get; set; }
        public int PingTimeoutMs { get; set; }
        public string PingUri { get; private set; }
        public string AnalyticsHost { get; private set; }
        private PlatformTypes RunningPlatformTypes { get; set; }
        public bool IsMac => RunningPlatformTypes == PlatformTypes.Mac;

        private void LoadValuesFromConfiguration()
        {
            // Detects the machine the code is running on, which only feeds IsMac;
            // ApplicationPlatformTypes is the separate value that selects the configuration
            // entries.
            RunningPlatformTypes = PlatformDetector.RunningPlatform();
            TopLevelDomain = ConfigProvider.GetKey(Application, ApplicationPlatformTypes, "TopLevelDomain");
            ClientId = ConfigProvider.GetKey(Application, ApplicationPlatformTypes, "ClientId");
            RedirectUri = ConfigProvider.GetKey(Application, ApplicationPlatformTypes, "RedirectUri");
            SsoIdpString = ConfigProvider.GetKey(Application, ApplicationPlatformTypes, "SsoIDP");
            AnalyticsKey = ConfigProvider.GetKey(Application, ApplicationPlatformTypes, "AnalyticsKey");
            // Only the exact text "1" enables analytics; "true", "yes" or a missing key all give
            // false.
            AnalyticsEnabled = ConfigProvider.GetKey(Application, ApplicationPlatformTypes, "AnalyticsEnabled") == "1";
            ShowDevTools = ConfigProvider.GetKey(Application, ApplicationPlatformTypes, "ShowDevTools") == "1";
            // The default is set before parsing so a failed parse leaves it in place: a missing
            // key or "abc" gives 2500, while "0" gives 0.
            PreOpenDelayMs = DefaultPreOpenDelayMs;
            if (int.TryParse(ConfigProvider.GetKey(Application, ApplicationPlatformTypes, "PreOpenDelayMs"), out var preOpenDelayMs))
            {
                PreOpenDelayMs = preOpenDelayMs;
            }

            // 1200000 ms is 20 minutes; this and the ping timeout are not read from configuration.
            ClientTimeoutForUploadDownloadOfFile = 1200000;
            PingTimeoutMs = 5000;
            // The ?? only replaces null, so an empty string returned by the provider is kept as
            // the ping URI.
            PingUri = ConfigProvider.GetKey(Application, ApplicationPlatformTypes, "PingUri") ?? "https://ping.example/ping";
            AnalyticsHost = ConfigProvider.GetKey(Application, ApplicationPlatformTypes, "AnalyticsHost");
        }

        
        /// <summary>
        /// Overwrites both overrides unconditionally; when the registry has no value and returns
        /// null or blank text, the getters fall back to the values loaded from configuration.
        /// </summary>
        public void SetClientIdOverrideIfPresentInRegistry(ApplicationTypes appType, IRegistryReader regReader)
        {
            OverrideClientId = regReader.GetValue(appType, "ClientId");
            OverrideRedirectUri = regReader.GetValue(appType, "RedirectUri");
        }

    }
}
