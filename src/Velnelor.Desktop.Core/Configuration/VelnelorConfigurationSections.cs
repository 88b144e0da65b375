namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Typed configuration sections for VelnelorDesktop application.
/// These classes provide strongly-typed access to configuration values.
/// </summary>
public class VelnelorConfiguration
{
    /// <summary>
    /// Gets or sets the application settings.
    /// </summary>
    public ApplicationSettings Application { get; set; } = new();

    /// <summary>
    /// Gets or sets the API settings.
    /// </summary>
    public ApiSettings Api { get; set; } = new();

    /// <summary>
    /// Gets or sets the authentication settings.
    /// </summary>
    public AuthenticationSettings Authentication { get; set; } = new();

    /// <summary>
    /// Gets or sets the feature flags.
    /// </summary>
    public FeatureSettings Features { get; set; } = new();

    /// <summary>
    /// Gets or sets the analytics settings.
    /// </summary>
    public AnalyticsSettings Analytics { get; set; } = new();

    /// <summary>
    /// Gets or sets the support settings.
    /// </summary>
    public SupportSettings Support { get; set; } = new();

    /// <summary>
    /// Gets or sets the auto-update settings.
    /// </summary>
    public AutoUpdateSettings AutoUpdate { get; set; } = new();

    /// <summary>
    /// Gets or sets the timer settings.
    /// </summary>
    public TimerSettings Timers { get; set; } = new();

    /// <summary>
    /// Gets or sets the consumer settings.
    /// </summary>
    public ConsumerSettings Consumers { get; set; } = new();

    /// <summary>
    /// Gets or sets the user agent string.
    /// </summary>
    public string UserAgent { get; set; } = "VelnelorDesktopPC";
}

/// <summary>
/// Application-specific settings.
/// </summary>
public class ApplicationSettings
{
    /// <summary>
    /// Gets or sets the application name.
    /// </summary>
    public string Name { get; set; } = "Velnelor Desktop";

    /// <summary>
    /// Gets or sets the setup type.
    /// </summary>
    public string SetupType { get; set; } = "exe";

    /// <summary>
    /// Gets or sets the pre-open delay in milliseconds.
    /// </summary>
    public int PreOpenDelayMs { get; set; } = 2500;

    /// <summary>
    /// Gets or sets the maximum file path length.
    /// </summary>
    public int MaxFilePathLength { get; set; } = 217;

    /// <summary>
    /// Gets or sets the maximum number of recently opened files.
    /// </summary>
    public int MaxNumberOfRecentlyOpenedFiles { get; set; } = 50;

    /// <summary>
    /// Gets or sets the maximum length of a recent file name.
    /// </summary>
    public int MaxLengthOfRecentFileName { get; set; } = 125;
}

/// <summary>
/// API and connectivity settings.
/// </summary>
public class ApiSettings
{
    /// <summary>
    /// Gets the effective API host based on configuration priority.
    /// </summary>
    /// <returns>The API host to use.</returns>
    public string GetEffectiveApiHost()
    {
        // If explicit APIHost is configured and not "velnelor.net", use it (environment override)
        if (!string.IsNullOrWhiteSpace(ApiHost) && !ApiHost.Contains("velnelor.net"))
        {
            return ApiHost;
        }

        // Otherwise, construct from TopLevelDomain
        return $"https://api.velnelor.{TopLevelDomain}";
    }

    /// <summary>
    /// Gets the effective login host based on configuration priority.
    /// </summary>
    /// <returns>The login host to use.</returns>
    public string GetEffectiveLoginHost()
    {
        // If explicit LoginHost is configured and not "velnelor.net", use it (environment override)
        if (!string.IsNullOrWhiteSpace(LoginHost) && !LoginHost.Contains("velnelor.net"))
        {
            // Same rule as the API host: only hosts outside "velnelor.net" are used as given.
            return LoginHost;
        }

        // Otherwise, construct from TopLevelDomain
        return $"https://login.velnelor.{TopLevelDomain}";
    }

    /// <summary>
    /// Gets or sets the top-level domain for constructing the service URLs.
    /// </summary>
    public string TopLevelDomain { get; set; } = "net";

    /// <summary>
    /// Gets or sets the API host URL (can be overridden per environment).
    /// </summary>
    public string ApiHost { get; set; } = "https://api.velnelor.net";

    /// <summary>
    /// Gets or sets the Login host URL (can be overridden per environment).
    /// </summary>
    public string LoginHost { get; set; } = "https://login.velnelor.net";

    /// <summary>
    /// Gets or sets the client timeout in milliseconds.
    /// </summary>
    public int ClientTimeout { get; set; } = 6000;

    /// <summary>
    /// Gets or sets the maximum number of retry attempts.
    /// </summary>
    public int RetryMaxTimes { get; set; } = 3;

    /// <summary>
    /// Gets or sets the base retry interval in seconds.
    /// </summary>
    public int RetryBaseIntervalInSeconds { get; set; } = 1;

    /// <summary>
    /// Gets or sets the web request timeout in milliseconds.
    /// </summary>
    public int WebRequestTimeoutMs { get; set; } = 600000;

    /// <summary>
    /// Gets or sets the timeout for file upload/download operations in milliseconds.
    /// </summary>
    public int ClientTimeoutForUploadDownloadOfFile { get; set; } = 1200000;

    /// <summary>
    /// Gets or sets the timeout for ping operations in milliseconds.
    /// </summary>
    public int PingTimeoutMs { get; set; } = 5000;

    /// <summary>
    /// Gets or sets the base address of the connectivity check; a suffix 01 to 10 is appended.
    /// </summary>
    public string PingUri { get; set; } = "https://ping.example/ping";

    /// <summary>
    /// Gets or sets the json-home address of the web links; when unset it is derived from the
    /// top-level domain.
    /// </summary>
    public string? WebHomeUri { get; set; }
}

/// <summary>
/// Authentication and authorization settings.
/// </summary>
public class AuthenticationSettings
{
    /// <summary>
    /// Gets or sets the client ID.
    /// </summary>
    public string ClientId { get; set; } = "YOUR_CLIENT_ID";

    /// <summary>
    /// Gets or sets the redirect URI.
    /// </summary>
    public string RedirectUri { get; set; } = "velnelor%3A%2F%2Flogin-callback%2FF577986E-61E1-43BB-A664-9BDFDBAA86DA";

    /// <summary>
    /// Gets or sets the SSO IDP string.
    /// </summary>
    public string? SsoIdp { get; set; }
}

/// <summary>
/// Feature flags and toggles.
/// </summary>
public class FeatureSettings
{
    /// <summary>
    /// Gets or sets a value indicating whether auto-update is enabled.
    /// </summary>
    public bool AutoUpdateEnabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether analytics is enabled.
    /// </summary>
    public bool AnalyticsEnabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether developer tools are shown.
    /// </summary>
    public bool ShowDevTools { get; set; }
}

/// <summary>
/// Analytics configuration.
/// </summary>
public class AnalyticsSettings
{
    /// <summary>
    /// Gets or sets the analytics key.
    /// </summary>
    public string Key { get; set; } = "YOUR_ANALYTICS_KEY";

    /// <summary>
    /// Gets or sets the address the analytics batches are sent to.
    /// </summary>
    public string? Host { get; set; }
}

/// <summary>
/// Support and help settings.
/// </summary>
public class SupportSettings
{
    /// <summary>
    /// Gets or sets the support URI.
    /// </summary>
    public string Uri { get; set; } = "https://velnelor.zendesk.com/home";
}

/// <summary>
/// Auto-update configuration.
/// </summary>
public class AutoUpdateSettings
{
    /// <summary>
    /// Gets or sets the base updater location URL.
    /// </summary>
    public string Location { get; set; } = "https://public.velnelor.com/apps/huddledesktop/uk/";

    /// <summary>
    /// Gets or sets the package file name.
    /// </summary>
    public string PackageFileName { get; set; } = "updatepackage";

    /// <summary>
    /// Gets or sets the manifest file name.
    /// </summary>
    public string ManifestFileName { get; set; } = "update-manifest.txt";

    /// <summary>
    /// Gets the full package download URI.
    /// </summary>
    /// <returns>The complete package URI.</returns>
    public Uri GetPackageUri()
    {
        // The trailing slash matters: without it the relative Uri constructor would replace the
        // last path segment instead of appending the file name.
        var baseUri = new Uri(Location.EndsWith("/") ? Location : Location + "/");
        return new Uri(baseUri, PackageFileName);
    }

    /// <summary>
    /// Gets the full manifest download URI.
    /// </summary>
    /// <returns>The complete manifest URI.</returns>
    public Uri GetManifestUri()
    {
        // Same trailing-slash rule as the package URI.
        var baseUri = new Uri(Location.EndsWith("/") ? Location : Location + "/");
        return new Uri(baseUri, ManifestFileName);
    }
}

/// <summary>
/// Timer and polling settings.
/// </summary>
public class TimerSettings
{
    /// <summary>
    /// Gets or sets the fast timer interval in milliseconds.
    /// </summary>
    public int IntervalFast { get; set; } = 1000;

    /// <summary>
    /// Gets or sets the slow timer interval in milliseconds.
    /// </summary>
    public int IntervalSlow { get; set; } = 10000;

    /// <summary>
    /// Gets or sets the traffic status icon animation interval in milliseconds.
    /// </summary>
    public int TrafficStatusIconAnimation { get; set; } = 187;

    /// <summary>
    /// Gets or sets the push reconnect interval in minutes.
    /// </summary>
    public int PushReconnectInMinutes { get; set; } = 60;
}

/// <summary>
/// Consumer and worker settings.
/// </summary>
public class ConsumerSettings
{
    /// <summary>
    /// Gets or sets the count of download and open consumers.
    /// </summary>
    public int CountDownloadAndOpen { get; set; } = 3;

    /// <summary>
    /// Gets or sets the count of other consumers.
    /// </summary>
    public int CountDownloadOther { get; set; } = 3;

    /// <summary>
    /// Gets or sets the count of upload consumers.
    /// </summary>
    public int CountUpload { get; set; } = 1;

    /// <summary>
    /// Gets or sets the count of metadata consumers.
    /// </summary>
    public int CountMetaData { get; set; } = 1;
}
