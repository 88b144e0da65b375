/*
 * Builds the desktop client's settings in one constructor pass. It first reads keys through the
 * injected config provider, then derives the login and API hosts, the web and marketing URIs, and
 * every local folder and file path from the top-level domain and the settings folder name. Paths
 * are rooted in the per-user local application data folder, except the Mac log folder. Later
 * getters assemble the installer arguments for auto update from the domain, analytics, SSO and
 * proxy settings, and choose the Exe or MSI set from the operating system and the recorded setup
 * type.
 */
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Communication.Proxy;
using System;
using System.IO;
using System.Reflection;
using IConfiguration = Velnelor.Desktop.Common.Configuration.IConfiguration;

namespace Velnelor.Desktop.Common.Configuration
{
  public class Configuration : CommonConfiguration, IConfiguration
  {
    private const string MarketingHuddledesktopFirstuse = "{0}/marketing/huddledesktop/firstuse";

    private const string SupportUriDefault = "http://velnelor.zendesk.com/home";

    private const string AutoUpdateUriDefault = "https://www.velnelor.com/apps/huddledesktop/uk";

    private const string MacKeychainIdValue = "Velnelor-Desktop";

    private const string RequestResponseTypeCodeClientIdRedirectUri = "{0}/request?response_type=code&client_id={1}&redirect_uri={2}";

    /// <summary>
    /// The parameterless form builds the default provider chain, then runs the same setup as the
    /// constructor that takes a provider.
    /// </summary>
    public Configuration()
      : this(new ConfigProvider(new ConfigurationWrapper(), new EnvironmentProvider()))
    {
    }

    public string LogFolderPath { get; private set; } = string.Empty;

    public string AnalyticsStorePath { get; protected set; } = string.Empty;

    public string UserAgent { get; private set; } = string.Empty;

    public string CredentialFilePath { get; set; } = string.Empty;

    public string MacKeychainId { get; private set; } = string.Empty;

    public string FileQueueFolderPath { get; set; } = string.Empty;

    public string AvatarStorePath { get; set; } = string.Empty;

    public string FileMetadataFolderPath { get; set; } = string.Empty;

    public string FileStoreFolderPath { get; set; } = string.Empty;

    public string OptionStoreFolderPath { get; set; } = string.Empty;

    public string UserSettingsPath { get; private set; } = string.Empty;

    public string WebLinksStorePath { get; private set; } = string.Empty;

    public Uri AutoUpdateUri { get; private set; } = new Uri(AutoUpdateUriDefault);

    public string SupportUri { get; private set; } = SupportUriDefault;

    public string AutoUpdatePackageFileName { get; private set; } = string.Empty;

    public string AutoUpdateTempFolder { get; set; } = string.Empty;

    public string AutoUpdateManifestFileName { get; private set; } = string.Empty;

    public string WindowsSetupType { get; private set; } = string.Empty;

    /// <summary>
    /// The url used when doing a first login
    /// </summary>
    public string LoginHost { get; private set; } = string.Empty;

    /// <summary>
    /// The host used in subsequent API interations
    /// </summary>
    public string APIHost { get; protected internal set; } = string.Empty;

    public string SettingsFolderPath { get; private set; } = string.Empty;

    public Configuration(IConfigProvider configProvider)
      : base(configProvider)
    {
      // This default must be set before GetSettingsFromConfig runs, because that method replaces
      // it only with a positive configured value; a missing or non-numeric key leaves 60.
      PushReconnectInMinutes = 60;
      // This runs before any path is built because it sets SettingsFolderPath to a bare folder
      // name, which the combine step below then roots in local application data.
      GetSettingsFromConfig(configProvider);
      LoginHost = $"https://login.velnelor.{TopLevelDomain}";
      APIHost = $"https://api.velnelor.{TopLevelDomain}";
      WebHomeUri = GetWebHomeUri(TopLevelDomain);
      MarketingUri = new Uri(string.Format(MarketingHuddledesktopFirstuse, APIHost));
      MacKeychainId = MacKeychainIdValue;
      TimerTrafficStatusIconAnimation = 187;
      TimerIntervalFast = 1000;
      TimerIntervalSlow = 10000;
      MaxFilePathLength = 217;

      // Override and set the settings folder path.
      SettingsFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Velnelor", SettingsFolderPath);

      // Every store path below hangs off the already rooted SettingsFolderPath, so these lines
      // must stay after it. On Windows with no override key, the credentials file lands in
      // LocalApplicationData\Velnelor\Velnelor\credentials.dat.
      OptionStoreFolderPath = SettingsFolderPath;
      CredentialFilePath = Path.Combine(SettingsFolderPath, "credentials.dat");
      FileQueueFolderPath = Path.Combine(SettingsFolderPath, "FileQueue");
      FileMetadataFolderPath = Path.Combine(SettingsFolderPath, "FileMetadata");
      FileStoreFolderPath = Path.Combine(SettingsFolderPath, "Files");
      UserSettingsPath = Path.Combine(SettingsFolderPath, "userSettings.dat");
      WebLinksStorePath = Path.Combine(SettingsFolderPath, "links.json");
      AnalyticsStorePath = Path.Combine(SettingsFolderPath, "a.dat");

      // Windows Log Folder is C:\Users\<UserName>\AppData\Local\Velnelor\Velnelor\Log
      // Mac Log Folder is ~/Library/Logs/Velnelor/Velnelor
      LogFolderPath = !IsMac ? Path.Combine(SettingsFolderPath, "Log") : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Library", "Logs", "Velnelor", "Velnelor");
      // This path is nested under FileMetadataFolderPath, so it must follow the line that sets
      // that path.
      AvatarStorePath = Path.Combine(FileMetadataFolderPath, "Avatars");
      AutoUpdatePackageFileName = "updatepackage";
      AutoUpdateTempFolder = Path.Combine(SettingsFolderPath, "AutoUpdate");
      AutoUpdateManifestFileName = "update-manifest.txt";

      Retry_MaxTimes = 3;
      Retry_BaseIntervalInSeconds = 1;
      ClientTimeout = 6000;

      MaxNumberOfRecentlyOpenedFiles = 50;
      MaxLengthOfRecentFileName = 125;

      ConsumerCountDownloadAndOpen = 3;
      ConsumerCountDownloadOther = 3;
      ConsumerCountUpload = 1;
      ConsumerCountMetaData = 1;
    }

    protected override ApplicationTypes Application => ApplicationTypes.Desktop;

    protected override PlatformTypes ApplicationPlatformTypes => IsMac ? PlatformTypes.Mac : PlatformTypes.Windows;

    public int ClientTimeout { get; protected set; }

    public int TimerIntervalSlow { get; set; }

    public int TimerIntervalFast { get; set; }

    public int PushReconnectInMinutes { get; set; }

    public Uri MarketingUri { get; private set; }

    public int MaxNumberOfRecentlyOpenedFiles { get; private set; }

    public int MaxLengthOfRecentFileName { get; private set; }

    public int MaxFilePathLength { get; set; }

    public int TimerTrafficStatusIconAnimation { get; private set; }

    public bool AutoUpdateEnabled { get; set; }

    /// <summary>
    /// Each read calls Guid.NewGuid, so two reads give different installer log file names; the
    /// config fragment comes first and the proxy fragment follows it.
    /// </summary>
    public string AutoUpdateMsiArguments => "AUTOSTART=\"1\" AUTOUPDATEENABLED=\"1\" " + GetConfigUpdateArguments + GetProxyUpdateArguments + $" /lvx+ log{Guid.NewGuid()}.txt ";

    public bool InstalledUsingExe { get; private set; }

    /// <summary>
    /// This set is used instead of the MSI set when GetOsType reports WinExe; unlike the MSI set,
    /// it carries no AUTOUPDATEENABLED flag and no installer log switch.
    /// </summary>
    public string AutoUpdateExeArguments => @"/quiet AUTOSTART=""1"" " + GetConfigUpdateArguments + GetProxyUpdateArguments;

    public int Retry_MaxTimes { get; protected set; }

    public int Retry_BaseIntervalInSeconds { get; protected set; }

    public int ConsumerCountDownloadAndOpen { get; private set; }

    public int ConsumerCountDownloadOther { get; private set; }

    public int ConsumerCountUpload { get; private set; }

    public int ConsumerCountMetaData { get; private set; }

    public Uri WebHomeUri { get; private set; }

    public Uri AuthorisationFormURI
    {
      get
      {
        string formUri = string.Format(RequestResponseTypeCodeClientIdRedirectUri, LoginHost, ClientId, RedirectUri);
        if (!string.IsNullOrWhiteSpace(SsoIdpString))
        {
          formUri += string.Format("&idp={0}", SsoIdpString);
        }
        return new Uri(formUri);
      }
    }

    /// <summary>
    /// This is false when no provider is assigned; GetProxyUpdateArguments tests it first, so it
    /// never dereferences a null ProxyProvider.
    /// </summary>
    public bool HasProxy => ProxyProvider != null && ProxyProvider.WebProxy != null;

    public IProxyProvider ProxyProvider { get; set; }

    protected string GetConfigUpdateArguments
    {
      get
      {
        var result = $"TLD=\"{TopLevelDomain}\" USE_ANALYTICS=\"{AnalyticsEnabled}\"";
        if (!string.IsNullOrWhiteSpace(SsoIdpString))
        {
          // The trailing space separates this fragment from the proxy fragment that may follow;
          // without SSO, the proxy fragment's own leading space does that.
          result += $" SSO_IDP=\"{SsoIdpString}\" ";
        }
        return result;
      }
    }

    /// <summary>
    /// This is empty when there is no proxy. For a system default proxy using default credentials
    /// it yields HAS_PROXY="1" PROXY_IS_SYS_DEFAULT="1" PROXY_USE_DEFAULT_CREDENTIALS="1" with no
    /// address; only a non-default proxy adds PROXY_MANUAL_ADDRESS taken from the provider's manual
    /// address setting.
    /// </summary>
    protected string GetProxyUpdateArguments => !HasProxy ? string.Empty : $" HAS_PROXY=\"1\" PROXY_IS_SYS_DEFAULT=\"{(ProxyProvider.IsSystemDefaultProxy ? "1" : "0")}\" PROXY_USE_DEFAULT_CREDENTIALS=\"{(ProxyProvider.IsUsingDefaultCredentials ? "1" : "0")}\" {(!ProxyProvider.IsSystemDefaultProxy ? "PROXY_MANUAL_ADDRESS=\"" + ProxyProvider.ManualAddressSetting + "\"" : string.Empty)}";

    /// <summary>
    /// Used only to turn the configured setup type into the lowercase strings "msi" or "exe" in
    /// GetSettingsFromConfig.
    /// </summary>
    private enum WindowsSetup
    {
      Msi,
      Exe,
    }

    /// <summary>
    /// Get a full file path to the auto update package for the config provided
    /// </summary>
    public static Uri GetAutoUpdatePackageUri(IConfiguration configuration, string packageFileName) => new Uri(configuration.AutoUpdateUri, packageFileName);

    /// <summary>
    /// Gets the full file path to the auto update manifest for the config provided
    /// </summary>
    /// <param name="configuration">The configuration to base the file path upon</param>
    public static Uri GetUpdateManifestUri(IConfiguration configuration) => new Uri(configuration.AutoUpdateUri, configuration.AutoUpdateManifestFileName);

    /// <summary>
    /// Unix and MacOSX both map to OSX. On Windows the setup type wins over bitness: "exe" gives
    /// WinExe even in a 64-bit process; otherwise a 64-bit process gives Win64Bit and anything else
    /// gives Win32Bit. A missing SetupType key is stored as "exe", so such installs report WinExe.
    /// </summary>
    public OperatingSystemTypes GetOsType()
    {
      PlatformID p = Environment.OSVersion.Platform;
      if (p == PlatformID.MacOSX || p == PlatformID.Unix)
      {
        return OperatingSystemTypes.OSX;
      }

      OperatingSystemTypes osType = OperatingSystemTypes.Win32Bit;
      if (WindowsSetupType.ToLower() == "exe")
      {
        osType = OperatingSystemTypes.WinExe;
      }
      else if (Environment.Is64BitProcess)
      {
        osType = OperatingSystemTypes.Win64Bit;
      }

      return osType;
    }

    /// <summary>
    /// Auto update arguments
    /// </summary>
    /// <returns>The full argument string to use when doing an update via the auto update flow</returns>    
    public string ArgumentsStringForAutoUpdate()
    {
      // Only WinExe selects the Exe arguments; Win32Bit, Win64Bit and OSX all receive the MSI set.
      if (GetOsType() == OperatingSystemTypes.WinExe)
      {
        return AutoUpdateExeArguments;
      }

      return AutoUpdateMsiArguments;
    }

    public Uri GetVelnelorUriFromPartial(string partialUri)
    {
      return new Uri(APIHost + partialUri);
    }

    private static Uri GetWebHomeUri(string topLevelDomain)
    {
      if (topLevelDomain == "com")
      {
        return new Uri("https://us.velnelor.com");
      }

      return new Uri($"https://my.velnelor.{topLevelDomain}");
    }

    private void GetSettingsFromConfig(IConfigProvider configProvider)
    {
      // Application and ApplicationPlatformTypes are overridden in this class, so the desktop keys
      // for Mac or Windows are requested. The assembly version string follows a slash; if the
      // version is null, the result ends in a bare slash.
      UserAgent = configProvider.GetKey(Application, ApplicationPlatformTypes, "UserAgent") + "/" + Assembly.GetExecutingAssembly().GetName().Version?.ToString();
      // Only the exact string "1" enables auto update, so "true", "yes" or a missing key leave it
      // off; WasInstalledByExe below follows the same rule.
      AutoUpdateEnabled = configProvider.GetKey(Application, ApplicationPlatformTypes, "AutoUpdateEnabled") == "1";
      // Anything other than exactly "msi", including a missing key or "MSI", is stored as "exe".
      WindowsSetupType = (configProvider.GetKey(Application, ApplicationPlatformTypes, "SetupType") == "msi" ? WindowsSetup.Msi : WindowsSetup.Exe).ToString().ToLower();
      InstalledUsingExe = configProvider.GetKey(Application, ApplicationPlatformTypes, "WasInstalledByExe") == "1";
      // A blank or whitespace value falls back to the built-in support address; the key is read
      // twice, once to test it and once to use it.
      SupportUri = string.IsNullOrWhiteSpace(configProvider.GetKey(Application, ApplicationPlatformTypes, "SupportUri")) ? SupportUriDefault : configProvider.GetKey(Application, ApplicationPlatformTypes, "SupportUri");
      AutoUpdateUri = GetAutoUpdateUri(configProvider);
      var settingsPath = configProvider.GetKey(Application, ApplicationPlatformTypes, "SettingsPathOverride");
      // Only whether the override key is present matters, because its value is never used. A
      // present key gives the folder name "VelnelorTestOverride".
      SettingsFolderPath = string.IsNullOrWhiteSpace(settingsPath) ? "Velnelor" : "VelnelorTestOverride";

      int pushReconnect = 0;
      // A failed parse leaves 0, and the guard below ignores zero and negatives. So "abc" or "-5"
      // keep the earlier default of 60, while "15" sets 15.
      int.TryParse(configProvider.GetKey(Application, ApplicationPlatformTypes, "PushReconnectInMinutes"), out pushReconnect);
      if (pushReconnect > 0)
      {
        PushReconnectInMinutes = pushReconnect;
      }
    }

    /// <summary>
    /// A missing or empty AutoUpdateLocation falls back to the built-in default; whitespace alone
    /// is not treated as empty here.
    /// </summary>
    private Uri GetAutoUpdateUri(IConfigProvider configProvider)
    {
      var autoUpdateUri = configProvider.GetKey(Application, ApplicationPlatformTypes, "AutoUpdateLocation");
      if (string.IsNullOrEmpty(autoUpdateUri))
      {
        autoUpdateUri = AutoUpdateUriDefault;
      }

      // If uri does not end in a trailing slash, add one!
      if (!autoUpdateUri.EndsWith("/"))
      {
        // The slash matters for the relative Uri combining in GetUpdateManifestUri and
        // GetAutoUpdatePackageUri. A base of .../huddledesktop/uk plus update-manifest.txt would
        // replace the last segment and give .../huddledesktop/update-manifest.txt, while .../uk/
        // gives .../uk/update-manifest.txt.
        autoUpdateUri += "/";
      }

      // A value that is not an absolute URI makes the Uri constructor throw, which aborts the
      // whole Configuration constructor.
      return new Uri(autoUpdateUri);
    }
  }
}
