/*
 * Exposes the values of a ModernConfigurationService through the legacy IConfiguration contract.
 * The constructor reads the configuration once, copying the API host, timeouts, timers, consumer
 * counts, update settings and URIs into plain properties, and builds every local storage path
 * under the local application data folder. Other members read the live VelnelorConfig on each
 * access, and several combine a locally set override with the configured fallback. Auto-update
 * installer arguments and the authorisation form URI are assembled on demand, so overrides and
 * settable values changed after construction show up in them.
 */
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Communication.Proxy;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Reflection;

namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Adapter that bridges modern configuration (VelnelorConfiguration) 
/// to the legacy IConfiguration interface
/// </summary>
public class ModernToLegacyConfigurationAdapter : IConfiguration
{
    private readonly ModernConfigurationService _modernConfig;
    private readonly ILogger<ModernToLegacyConfigurationAdapter> _logger;
    /// <summary>
    /// True for both the MacOSX and Unix platform IDs, so any Unix-like host is treated as Mac when
    /// choosing the log folder and in GetOsType.
    /// </summary>
    private readonly bool _isMac;

    /// <summary>
    /// Settable, but MarketingUri was built from the constructor-time value and does not follow
    /// later changes, while GetVelnelorUriFromPartial reads the current value on each call.
    /// </summary>
    public string APIHost { get; set; } = string.Empty;
    public string SsoIdpString { get; set; } = string.Empty;
    public string SupportUri { get; private set; } = string.Empty;
    public string AutoUpdatePackageFileName { get; private set; } = string.Empty;
    public string AutoUpdateTempFolder { get; set; } = string.Empty;
    public string AutoUpdateManifestFileName { get; private set; } = string.Empty;
    public string WindowsSetupType { get; private set; } = string.Empty;
    public string LogFolderPath { get; private set; } = string.Empty;
    public string SettingsFolderPath { get; private set; } = string.Empty;
    public string CredentialFilePath { get; set; } = string.Empty;
    public string FileQueueFolderPath { get; set; } = string.Empty;
    public string FileMetadataFolderPath { get; set; } = string.Empty;
    public string FileStoreFolderPath { get; set; } = string.Empty;
    public string OptionStoreFolderPath { get; set; } = string.Empty;
    public string UserSettingsPath { get; private set; } = string.Empty;
    public string WebLinksStorePath { get; private set; } = string.Empty;
    public string AnalyticsStorePath { get; protected set; } = string.Empty;
    public string AvatarStorePath { get; set; } = string.Empty;
    public string MacKeychainId { get; private set; } = "Velnelor-Desktop";

    public ModernToLegacyConfigurationAdapter(
        ModernConfigurationService modernConfig,
        ILogger<ModernToLegacyConfigurationAdapter> logger)
    {
        _modernConfig = modernConfig ?? throw new ArgumentNullException(nameof(modernConfig));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // Computed before InitializePaths, which needs it to pick the log folder.
        _isMac = Environment.OSVersion.Platform == PlatformID.MacOSX ||
                 Environment.OSVersion.Platform == PlatformID.Unix;

        // Runs in the constructor, so the values are read from the configuration once. Later
        // changes to VelnelorConfig reach only the members that read Config on each access.
        InitializePaths();

        _logger.LogDebug("ModernToLegacyConfigurationAdapter initialized with environment: {Environment}",
            _modernConfig.CurrentEnvironment);
    }

    /// <summary>
    /// Resolved on every access, so members that go through Config see the service's current
    /// configuration rather than a snapshot.
    /// </summary>
    private VelnelorConfiguration Config => _modernConfig.VelnelorConfig;

    public string LoginHost => Config.Api.GetEffectiveLoginHost();

    public string TopLevelDomain
    {
        get => Config.Api.TopLevelDomain;
        // Assignments are discarded; the getter always returns the configured top-level domain.
        set { }
    }

    private string _overrideClientId = string.Empty;
    /// <summary>
    /// A non-empty override wins; assigning an empty string through OverrideClientId falls back to
    /// the configured value again.
    /// </summary>
    public string ClientId => string.IsNullOrEmpty(_overrideClientId) ? Config.Authentication.ClientId : _overrideClientId;

    private string _overrideRedirectUri = string.Empty;
    public string RedirectUri => string.IsNullOrEmpty(_overrideRedirectUri) ? Config.Authentication.RedirectUri : _overrideRedirectUri;

    /// <summary>
    /// Appends the executing assembly's version after a slash to the configured agent name.
    /// </summary>
    public string UserAgent => $"{Config.UserAgent}/{Assembly.GetExecutingAssembly().GetName().Version}";

    /// <summary>
    /// The numeric settings below are filled once by InitializePaths and keep those values unless a
    /// setter is used.
    /// </summary>
    public int ClientTimeout { get; protected set; }
    public int Retry_MaxTimes { get; protected set; }
    public int Retry_BaseIntervalInSeconds { get; protected set; }
    public int TimerIntervalSlow { get; set; }
    public int TimerIntervalFast { get; set; }
    public int TimerTrafficStatusIconAnimation { get; private set; }
    public int PushReconnectInMinutes { get; set; }
    public int MaxNumberOfRecentlyOpenedFiles { get; private set; }
    public int MaxLengthOfRecentFileName { get; private set; }
    public int MaxFilePathLength { get; set; }

    public Uri MarketingUri { get; private set; }
    public Uri WebHomeUri { get; private set; }
    /// <summary>
    /// Rebuilt on every access, so it reflects the current LoginHost, ClientId, RedirectUri and
    /// SsoIdpString.
    /// </summary>
    public Uri AuthorisationFormURI => GetAuthorisationFormUri();

    public Uri AutoUpdateUri { get; private set; }
    public bool AutoUpdateEnabled { get; set; }
    public string AutoUpdateMsiArguments => BuildAutoUpdateArguments("msi");
    public string AutoUpdateExeArguments => BuildAutoUpdateArguments("exe");
    public bool InstalledUsingExe { get; private set; }

    public int ConsumerCountDownloadAndOpen { get; private set; }
    public int ConsumerCountDownloadOther { get; private set; }
    public int ConsumerCountUpload { get; private set; }
    public int ConsumerCountMetaData { get; private set; }

    public string AnalyticsKey => Config.Analytics.Key;
    public bool AnalyticsEnabled
    {
        get => Config.Features.AnalyticsEnabled;
        // Assignments are discarded; the value always comes from the feature configuration.
        set { }
    }

    /// <summary>
    /// Needs both a provider and a non-null WebProxy on it; a provider without a proxy counts as no
    /// proxy.
    /// </summary>
    public bool HasProxy => ProxyProvider?.WebProxy != null;
    public IProxyProvider? ProxyProvider { get; set; }
    public bool IsMac => _isMac;

    /// <summary>
    /// Write-only; the stored value is read only by ClientId and, through it, by the authorisation
    /// form URI.
    /// </summary>
    public string OverrideClientId
    {
        set => _overrideClientId = value;
    }

    public string OverrideRedirectUri
    {
        set => _overrideRedirectUri = value;
    }

    private bool _showDevTools;
    public bool ShowDevTools
    {
        // Combined with OR, so setting false cannot switch off dev tools when the configuration
        // enables them.
        get => _showDevTools || Config.Features.ShowDevTools;
        set => _showDevTools = value;
    }

    private int _preOpenDelayMs;
    public int PreOpenDelayMs
    {
        // Only a positive override is used; assigning 0 or a negative number restores the
        // configured delay.
        get => _preOpenDelayMs > 0 ? _preOpenDelayMs : Config.Application.PreOpenDelayMs;
        set => _preOpenDelayMs = value;
    }

    private int _clientTimeoutForUploadDownloadOfFile;
    public int ClientTimeoutForUploadDownloadOfFile
    {
        // Same rule as PreOpenDelayMs: values of 0 or less fall back to the configured timeout.
        get => _clientTimeoutForUploadDownloadOfFile > 0
            ? _clientTimeoutForUploadDownloadOfFile
            : Config.Api.ClientTimeoutForUploadDownloadOfFile;
        set => _clientTimeoutForUploadDownloadOfFile = value;
    }

    private int _pingTimeoutMs;
    public int PingTimeoutMs
    {
        get => _pingTimeoutMs > 0 ? _pingTimeoutMs : Config.Api.PingTimeoutMs;
        set => _pingTimeoutMs = value;
    }

    public string PingUri => Config.Api.PingUri;

    public string AnalyticsHost => Config.Analytics.Host;

    public void SetClientIdOverrideIfPresentInRegistry(ApplicationTypes application, IRegistryReader registryReader)
    {
        // Both parameters are ignored; a client id override can only be applied through
        // OverrideClientId.
        _logger.LogDebug("SetClientIdOverrideIfPresentInRegistry called - no-op in modern config");
    }

    private void InitializePaths()
    {
        // Must be assigned before MarketingUri, which is built from APIHost further down.
        APIHost = Config.Api.GetEffectiveApiHost();

        ClientTimeout = Config.Api.ClientTimeout;
        Retry_MaxTimes = Config.Api.RetryMaxTimes;
        Retry_BaseIntervalInSeconds = Config.Api.RetryBaseIntervalInSeconds;

        TimerIntervalFast = Config.Timers.IntervalFast;
        TimerIntervalSlow = Config.Timers.IntervalSlow;
        TimerTrafficStatusIconAnimation = Config.Timers.TrafficStatusIconAnimation;
        PushReconnectInMinutes = Config.Timers.PushReconnectInMinutes;

        MaxNumberOfRecentlyOpenedFiles = Config.Application.MaxNumberOfRecentlyOpenedFiles;
        MaxLengthOfRecentFileName = Config.Application.MaxLengthOfRecentFileName;
        MaxFilePathLength = Config.Application.MaxFilePathLength;

        ConsumerCountDownloadAndOpen = Config.Consumers.CountDownloadAndOpen;
        ConsumerCountDownloadOther = Config.Consumers.CountDownloadOther;
        ConsumerCountUpload = Config.Consumers.CountUpload;
        ConsumerCountMetaData = Config.Consumers.CountMetaData;

        AutoUpdateEnabled = Config.Features.AutoUpdateEnabled;
        SupportUri = Config.Support.Uri;
        // A null IdP becomes empty, so the later whitespace checks treat it as absent.
        SsoIdpString = Config.Authentication.SsoIdp ?? string.Empty;
        WindowsSetupType = Config.Application.SetupType;

        // A blank configured home URI is derived from the top-level domain instead.
        WebHomeUri = string.IsNullOrWhiteSpace(Config.Api.WebHomeUri) ? GetWebHomeUri(Config.Api.TopLevelDomain) : new Uri(Config.Api.WebHomeUri);
        // Plain concatenation, so APIHost must be an absolute URI; a trailing slash on it would
        // give a double slash.
        MarketingUri = new Uri($"{APIHost}/marketing/huddledesktop/firstuse");

        // new Uri throws if the configured location is not a valid absolute URI, which aborts
        // construction.
        AutoUpdateUri = new Uri(Config.AutoUpdate.Location);
        AutoUpdatePackageFileName = Config.AutoUpdate.PackageFileName;
        AutoUpdateManifestFileName = Config.AutoUpdate.ManifestFileName;

        // Base folder for every store below: LocalApplicationData/Velnelor/Velnelor.
        var velnelorSettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Velnelor", "Velnelor");

        SettingsFolderPath = velnelorSettingsPath;
        OptionStoreFolderPath = velnelorSettingsPath;
        CredentialFilePath = Path.Combine(velnelorSettingsPath, "credentials.dat");
        FileQueueFolderPath = Path.Combine(velnelorSettingsPath, "FileQueue");
        FileMetadataFolderPath = Path.Combine(velnelorSettingsPath, "FileMetadata");
        FileStoreFolderPath = Path.Combine(velnelorSettingsPath, "Files");
        UserSettingsPath = Path.Combine(velnelorSettingsPath, "userSettings.dat");
        WebLinksStorePath = Path.Combine(velnelorSettingsPath, "links.json");
        AnalyticsStorePath = Path.Combine(velnelorSettingsPath, "a.dat");
        // Depends on FileMetadataFolderPath having been assigned above.
        AvatarStorePath = Path.Combine(FileMetadataFolderPath, "Avatars");
        AutoUpdateTempFolder = Path.Combine(velnelorSettingsPath, "AutoUpdate");

        // Only Windows keeps its logs beside the other stores; the Mac path is built from the
        // documents folder instead.
        LogFolderPath = _isMac
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Library", "Logs", "Velnelor", "Velnelor")
            : Path.Combine(velnelorSettingsPath, "Log");
    }

    private Uri GetAuthorisationFormUri()
    {
        var baseUrl = $"{LoginHost}/request?response_type=code&client_id={ClientId}&redirect_uri={RedirectUri}";
        // The idp parameter is appended only when SsoIdpString is not blank.
        return new Uri(string.IsNullOrWhiteSpace(SsoIdpString) ? baseUrl : baseUrl + "&idp=" + SsoIdpString);
    }

    private static Uri GetWebHomeUri(string topLevelDomain)
    {
        // The "com" domain maps to a regional host; every other domain is appended as it stands,
        // e.g. "de" gives my.velnelor.de.
        return topLevelDomain == "com"
            ? new Uri("https://us.velnelor.com")
            : new Uri("https://my.velnelor." + topLevelDomain);
    }

    private static string EscapeArgumentValue(string value)
    {
        // Doubles embedded quotes so a value stays inside its quoted argument, e.g. a"b becomes
        // a""b; null becomes empty.
        return (value ?? string.Empty).Replace("\"", "\"\"");
    }

    private string BuildAutoUpdateArguments(string type)
    {
        // Shared part for both installer types, e.g. TLD="de" USE_ANALYTICS="1", plus SSO_IDP when
        // an IdP is set.
        var args = $"TLD=\"{EscapeArgumentValue(TopLevelDomain)}\" USE_ANALYTICS=\"{(AnalyticsEnabled ? "1" : "0")}\"";

        if (!string.IsNullOrWhiteSpace(SsoIdpString))
            args += " SSO_IDP=\"" + EscapeArgumentValue(SsoIdpString) + "\"";

        // Any type other than "msi" takes the exe branch.
        if (type == "msi")
        {
            args = "AUTOSTART=\"1\" AUTOUPDATEENABLED=\"1\" " + args;
            // Proxy flags are added only when a proxy is actually present, and tell the installer
            // whether it is the system default.
            if (HasProxy && ProxyProvider != null)
            {
                args += " HAS_PROXY=\"1\" PROXY_IS_SYS_DEFAULT=\"" + (ProxyProvider.IsSystemDefaultProxy ? "1" : "0") + "\"";
            }
            // A new GUID on every call, so two calls never return the same string and each run
            // writes its own verbose log file.
            args += $" /lvx+ log{Guid.NewGuid()}.txt";
        }
        else
        {
            // The exe form gets /quiet and AUTOSTART but no proxy flags or log switch.
            args = "/quiet AUTOSTART=\"1\" " + args;
        }

        return args;
    }

    public Uri GetVelnelorUriFromPartial(string partialUri) => new Uri(APIHost + partialUri);

    /// <summary>
    /// Mac takes precedence over setup type. On Windows an "exe" setup type (any case) wins, and
    /// only otherwise does process bitness choose Win64Bit or Win32Bit.
    /// </summary>
    public OperatingSystemTypes GetOsType()
    {
        if (_isMac) return OperatingSystemTypes.OSX;
        if (WindowsSetupType.Equals("exe", StringComparison.OrdinalIgnoreCase))
            return OperatingSystemTypes.WinExe;
        return Environment.Is64BitProcess
            ? OperatingSystemTypes.Win64Bit
            : OperatingSystemTypes.Win32Bit;
    }

    public string ArgumentsStringForAutoUpdate()
    {
        // Only the WinExe type uses exe arguments; OSX, Win64Bit and Win32Bit all get the msi
        // form.
        return GetOsType() == OperatingSystemTypes.WinExe
            ? AutoUpdateExeArguments
            : AutoUpdateMsiArguments;
    }

    public static Uri GetAutoUpdatePackageUri(IConfiguration configuration, string packageFileName)
    {
        return new Uri(configuration.AutoUpdateUri, packageFileName);
    }

    public static Uri GetUpdateManifestUri(IConfiguration configuration)
    {
        // Same resolution rule as the package URI, using the manifest file name read at
        // construction.
        return new Uri(configuration.AutoUpdateUri, configuration.AutoUpdateManifestFileName);
    }
}
