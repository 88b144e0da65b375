/*
 * Maps an application, platform and top-level domain to a fixed settings environment held in a
 * static table. A lookup first takes an entry whose domain matches exactly; a domain from the
 * short test-domain list instead selects the dev entry for that application and platform. A found
 * entry comes back as a fresh object carrying the requested domain. A request with no match gets
 * an empty environment built from its inputs, so callers receive a non-null result either way.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velnelor.Desktop.Common.Configuration
{
  /// <summary>
  /// The class holds no instance state; both tables are static, so every instance answers the same
  /// way and shares the same entries.
  /// </summary>
  public class EnvironmentProvider : IEnvironmentProvider
  {
    /// <summary>
    /// Domains listed here have no table entry of their own and resolve to the dev entry. "dev"
    /// itself is not in the list; it matches the dev entries by exact comparison instead. None of
    /// these values equals "net", "com" or "dev", so a lookup can never match both an exact entry
    /// and a dev entry.
    /// </summary>
    private static readonly string[] TopLevelDomain = new[] { "x1", "f2", "q1", "q2", "q3", "cir", "test" };

    /// <summary>
    /// The table has twelve entries: Desktop on Windows and Mac, plus Office and Outlook on Windows
    /// only, each for "net", "com" and "dev". There is no entry for Linux, or for Office or Outlook
    /// on Mac, so those requests fall through to the empty environment. Each application, platform
    /// and domain triple appears once, and SingleOrDefault depends on that: a second entry with the
    /// same triple would make every matching lookup throw InvalidOperationException.
    /// </summary>
    private static readonly List<ConfigurationEnvironment> Environments = new List<ConfigurationEnvironment>
    {
      new ConfigurationEnvironment
      {
        // Key sets differ by application. Desktop entries carry UserAgent, while Office and
        // Outlook entries add keys such as Prefix, TableNames and MaxJsonLength. Only the Outlook
        // entries carry the attachment size, invite and e-mail style keys. Numeric and boolean
        // values are stored as strings, and every AutoUpdateLocation here ends with a slash.
        Application = ApplicationTypes.Desktop,
        Platform = PlatformTypes.Windows,
        TopLevelDomain = "net",
        PropertyBag = new Dictionary<string, string>
        {
          // For full description of these values please see App.config defaults
          {"UserAgent", "VelnelorDesktopPC"},
          {"ClientId", "CLIENT_ID_DESKTOP_PC"},
          {"RedirectUri", "velnelor%3A%2F%2Flogin-callback%2FF577986E-61E1-43BB-A664-9BDFDBAA86DA"},
          {"AnalyticsKey", "ANALYTICS_KEY"},
          {"SupportUri", "https://velnelor.zendesk.com/home"},
          {"AutoUpdateLocation", "https://public.velnelor.com/apps/huddledesktop/uk/"},
        }
      },

      new ConfigurationEnvironment
      {
        Application = ApplicationTypes.Desktop,
        Platform = PlatformTypes.Mac,
        TopLevelDomain = "net",
        PropertyBag = new Dictionary<string, string>
        {
          // For full description of these values please see App.config defaults
          {"UserAgent", "VelnelorDesktopMac"},
          {"ClientId", "CLIENT_ID_DESKTOP_MAC"},
          {"RedirectUri", "velnelor%3A%2F%2Flogin-callback%2FCAB47E36-A40A-4F4B-B9ED-4A286E15704A"},
          {"AnalyticsKey", "ANALYTICS_KEY"},
          {"SupportUri", "https://velnelor.zendesk.com/home"},
          {"AutoUpdateLocation", "https://public.velnelor.com/apps/huddledesktop/uk/"},
        }
      },

      new ConfigurationEnvironment
      {
        Application = ApplicationTypes.Office,
        Platform = PlatformTypes.Windows,
        TopLevelDomain = "net",
        PropertyBag = new Dictionary<string, string>
        {
          // For full description of these values please see App.config defaults
          {"ClientId", "CLIENT_ID_OFFICE"},
          {"RedirectUri", "urn:ietf:wg:oauth:2.0:oob"},
          {"AnalyticsKey", "ANALYTICS_KEY"},
          {"SupportUri", "https://velnelor.zendesk.com/home"},
          {"AutoUpdateLocation", "https://public.velnelor.com/apps/huddledesktop/uk/"},
          {"Prefix", "my"},
          {"DesktopMetadataDbLocation", @"velnelor\Velnelor\FileMetadata\metadata.dat"},
          {"TableNames", "DesktopDocumentToStore,VelnelorDocumentMetadata"},
          {"VelnelorForWindowsInstallDirectories", @"Velnelor\Velnelor"},
          {"MaxJsonLength", "52428800"},
          {"WebRequestTimeoutMs", "600000"},
          {"CacheResponseLimit", "200"},
        }
      },

      new ConfigurationEnvironment
      {
        Application = ApplicationTypes.Outlook,
        Platform = PlatformTypes.Windows,
        TopLevelDomain = "net",
        PropertyBag = new Dictionary<string, string>
        {
          // For full description of these values please see App.config defaults
          {"ClientId", "CLIENT_ID_OUTLOOK"},
          {"RedirectUri", "urn:ietf:wg:oauth:2.0:oob"},
          {"AnalyticsKey", "ANALYTICS_KEY"},
          {"SupportUri", "https://velnelor.zendesk.com/home"},
          {"AutoUpdateLocation", "https://public.velnelor.com/apps/huddledesktop/uk/"},
          {"Prefix", "my"},
          {"DesktopMetadataDbLocation", @"velnelor\Velnelor\FileMetadata\metadata.dat"},
          {"TableNames", "DesktopDocumentToStore,VelnelorDocumentMetadata"},
          {"VelnelorForWindowsInstallDirectories", @"Velnelor\Velnelor"},
          {"MaxJsonLength", "52428800"},
          {"WebRequestTimeoutMs", "600000"},
          {"CacheResponseLimit", "200"},
          {"AttachSizeMaxInMegaBytes", "20"},
          {"AddPublicLinkFeatureOn", "false"},
          {"ClientSettingsProvider.ServiceUri", ""},
          {"EmailParagraphStyle", " style=&quot;font-size: 12pt; font-family: Calibri,sans-serif&quot; "},
          {"InvitesOn", "true"},
          {"MessageSplit", "From:"},
        }
      },

      new ConfigurationEnvironment
      {
        Application = ApplicationTypes.Desktop,
        Platform = PlatformTypes.Windows,
        TopLevelDomain = "com",
        PropertyBag = new Dictionary<string, string>
        {
          // For full description of these values please see App.config defaults
          {"UserAgent", "VelnelorDesktopPC"},
          {"ClientId", "CLIENT_ID_DESKTOP_PC_US"},
          {"RedirectUri", "velnelor%3A%2F%2Flogin-callback%2F6330AE8D-1FAB-4F88-A5D6-095AA9B532C2"},
          {"AnalyticsKey", "ANALYTICS_KEY"},
          {"SupportUri", "https://us.velnelor.com/help"},
          {"AutoUpdateLocation", "https://public.velnelor.com/apps/huddledesktop/us/"},
        }
      },

      new ConfigurationEnvironment
      {
        Application = ApplicationTypes.Desktop,
        Platform = PlatformTypes.Mac,
        TopLevelDomain = "com",
        PropertyBag = new Dictionary<string, string>
        {
          // For full description of these values please see App.config defaults
          {"UserAgent", "VelnelorDesktopMac"},
          {"ClientId", "CLIENT_ID_DESKTOP_MAC_US"},
          {"RedirectUri", "velnelor%3A%2F%2Flogin-callback%2FCAB47E36-A40A-4F4B-B9ED-4A286E15704A"},
          {"AnalyticsKey", "ANALYTICS_KEY"},
          {"SupportUri", "https://us.velnelor.com/help"},
          {"AutoUpdateLocation", "https://public.velnelor.com/apps/huddledesktop/us/"},
        }
      },

      new ConfigurationEnvironment
      {
        Application = ApplicationTypes.Office,
        Platform = PlatformTypes.Windows,
        TopLevelDomain = "com",
        PropertyBag = new Dictionary<string, string>
        {
          // For full description of these values please see App.config defaults
          {"UserAgent", "VelnelorDesktopPC"},
          {"ClientId", "CLIENT_ID_OFFICE_US"},
          {"RedirectUri", "urn:ietf:wg:oauth:2.0:oob"},
          {"AnalyticsKey", "ANALYTICS_KEY"},
          {"SupportUri", "https://us.velnelor.com/help"},
          {"AutoUpdateLocation", "https://public.velnelor.com/apps/huddledesktop/us/"},
          {"Prefix", "us"},
          {"DesktopMetadataDbLocation", @"velnelor\Velnelor\FileMetadata\metadata.dat"},
          {"TableNames", "DesktopDocumentToStore,VelnelorDocumentMetadata"},
          {"VelnelorForWindowsInstallDirectories", @"Velnelor\Velnelor"},
          {"MaxJsonLength", "52428800"},
          {"WebRequestTimeoutMs", "600000"},
          {"CacheResponseLimit", "200"},
        }
      },

      new ConfigurationEnvironment
      {
        Application = ApplicationTypes.Outlook,
        Platform = PlatformTypes.Windows,
        TopLevelDomain = "com",
        PropertyBag = new Dictionary<string, string>
        {
          // For full description of these values please see App.config defaults
          {"ClientId", "CLIENT_ID_OUTLOOK_US"},
          {"RedirectUri", "urn:ietf:wg:oauth:2.0:oob"},
          {"AnalyticsKey", "ANALYTICS_KEY"},
          {"SupportUri", "https://us.velnelor.com/help"},
          {"AutoUpdateLocation", "https://public.velnelor.com/apps/huddledesktop/us/"},
          {"Prefix", "us"},
          {"DesktopMetadataDbLocation", @"velnelor\Velnelor\FileMetadata\metadata.dat"},
          {"TableNames", "DesktopDocumentToStore,VelnelorDocumentMetadata"},
          {"VelnelorForWindowsInstallDirectories", @"Velnelor\Velnelor"},
          {"MaxJsonLength", "52428800"},
          {"WebRequestTimeoutMs", "600000"},
          {"CacheResponseLimit", "200"},
          {"AttachSizeMaxInMegaBytes", "20"},
          {"AddPublicLinkFeatureOn", "false"},
          {"ClientSettingsProvider.ServiceUri", ""},
          {"EmailParagraphStyle", " style=&quot;font-size: 12pt; font-family: Calibri,sans-serif&quot; "},
          {"InvitesOn", "true"},
          {"MessageSplit", "From:"},
        }
      },

      #region Dev environments between here :)

      new ConfigurationEnvironment
      {
        Application = ApplicationTypes.Desktop,
        Platform = PlatformTypes.Windows,
        TopLevelDomain = "dev",
        PropertyBag = new Dictionary<string, string>
        {
          // For full description of these values please see App.config defaults
          {"UserAgent", "VelnelorDesktopPC"},
          {"ClientId", "CLIENT_ID_DESKTOP_PC"},
          {"RedirectUri", "velnelor%3A%2F%2Flogin-callback%2FF577986E-61E1-43BB-A664-9BDFDBAA86DA"},
          {"AnalyticsKey", "ANALYTICS_KEY_DEV"},
          {"SupportUri", "https://velnelor.zendesk.com/home"},
          {"AutoUpdateLocation", "https://velnelor-desktop-installer.s3.eu-west-2.amazonaws.com/uk/"},
        }
      },

      new ConfigurationEnvironment
      {
        Application = ApplicationTypes.Desktop,
        Platform = PlatformTypes.Mac,
        TopLevelDomain = "dev",
        PropertyBag = new Dictionary<string, string>
        {
          // For full description of these values please see App.config defaults
          {"UserAgent", "VelnelorDesktopMac"},
          {"ClientId", "CLIENT_ID_DESKTOP_MAC"},
          {"RedirectUri", "velnelor%3A%2F%2Flogin-callback%2FCAB47E36-A40A-4F4B-B9ED-4A286E15704A"},
          {"AnalyticsKey", "ANALYTICS_KEY_DEV"},
          {"SupportUri", "https://velnelor.zendesk.com/home"},
          {"AutoUpdateLocation", "https://velnelor-desktop-installer.s3.eu-west-2.amazonaws.com/uk/"},
        }
      },

      new ConfigurationEnvironment
      {
        Application = ApplicationTypes.Office,
        Platform = PlatformTypes.Windows,
        TopLevelDomain = "dev",
        PropertyBag = new Dictionary<string, string>
        {
          // For full description of these values please see App.config defaults
          {"ClientId", "CLIENT_ID_OFFICE"},
          {"RedirectUri", "urn:ietf:wg:oauth:2.0:oob"},
          {"AnalyticsKey", "ANALYTICS_KEY_DEV"},
          {"SupportUri", "https://velnelor.zendesk.com/home"},
          {"AutoUpdateLocation", "https://velnelor-desktop-installer.s3.eu-west-2.amazonaws.com/uk/"},
          {"Prefix", "my"},
          {"DesktopMetadataDbLocation", @"velnelor\Velnelor\FileMetadata\metadata.dat"},
          {"TableNames", "DesktopDocumentToStore,VelnelorDocumentMetadata"},
          {"VelnelorForWindowsInstallDirectories", @"Velnelor\Velnelor"},
          {"MaxJsonLength", "52428800"},
          {"WebRequestTimeoutMs", "600000"},
          {"CacheResponseLimit", "200"},
        }
      },

      new ConfigurationEnvironment
      {
        Application = ApplicationTypes.Outlook,
        Platform = PlatformTypes.Windows,
        TopLevelDomain = "dev",
        PropertyBag = new Dictionary<string, string>
        {
          {"TopLevelDomain", "dev"},
          // For full description of these values please see App.config defaults
          {"ClientId", "CLIENT_ID_OUTLOOK"},
          {"RedirectUri", "urn:ietf:wg:oauth:2.0:oob"},
          {"AnalyticsKey", "ANALYTICS_KEY_DEV"},
          {"SupportUri", "https://velnelor.zendesk.com/home"},
          {"AutoUpdateLocation", "https://velnelor-desktop-installer.s3.eu-west-2.amazonaws.com/uk/"},
          {"Prefix", "my"},
          {"DesktopMetadataDbLocation", @"velnelor\Velnelor\FileMetadata\metadata.dat"},
          {"TableNames", "DesktopDocumentToStore,VelnelorDocumentMetadata"},
          {"VelnelorForWindowsInstallDirectories", @"Velnelor\Velnelor"},
          {"MaxJsonLength", "52428800"},
          {"WebRequestTimeoutMs", "600000"},
          {"CacheResponseLimit", "200"},
          {"AttachSizeMaxInMegaBytes", "20"},
          {"AddPublicLinkFeatureOn", "false"},
          {"ClientSettingsProvider.ServiceUri", ""},
          {"EmailParagraphStyle", " style=&quot;font-size: 12pt; font-family: Calibri,sans-serif&quot; "},
          {"InvitesOn", "true"},
          {"MessageSplit", "From:"},
        }
      },

      #endregion Dev environments over here :)
    };

    /// <summary>
    /// The result is never null. For example, (Desktop, Windows, "net") returns the net entry's
    /// settings, and (Desktop, Windows, "q1") returns the dev entry's settings reporting "q1". Both
    /// (Desktop, Linux, "net") and (Desktop, Windows, "uk") return an environment with the given
    /// values and an empty PropertyBag.
    /// </summary>
    public ConfigurationEnvironment GetIEnvironment(ApplicationTypes application, PlatformTypes platform, string topLevelDomain)
    {
      // Because && binds tighter than ||, the test reads as an exact domain match, or else a
      // domain in the test list together with a dev entry. SingleOrDefault returns null when
      // nothing matches. A null topLevelDomain matches no entry and is not in the list either, so
      // it gets the empty fallback.
      var environment = Environments.SingleOrDefault(e => e.Application == application && e.Platform == platform && (e.TopLevelDomain == topLevelDomain || TopLevelDomain.Contains(topLevelDomain) && e.TopLevelDomain == "dev"));
      // Only the three scalar fields are copied. PropertyBag is assigned by reference, so the
      // returned dictionary is the same object as the static entry's, and adding or changing a key
      // alters it for every later lookup of that entry.
      if (environment != null)
      {
        // The stored entry is shared and static, so a copy of it carries the requested
        // domain. A dev entry therefore reports the caller's domain, for example "q1".
        environment = new ConfigurationEnvironment { TopLevelDomain = topLevelDomain, Application = environment.Application, Platform = environment.Platform, PropertyBag = environment.PropertyBag };
      }

      // The fallback gets a fresh empty Dictionary from ConfigurationEnvironment's initializer, so
      // callers can use PropertyBag without a null check, but reading any key through the indexer
      // throws KeyNotFoundException.
      return environment ?? new ConfigurationEnvironment { TopLevelDomain = topLevelDomain, Application = application, Platform = platform };
    }
  }
}
