using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Core.UI.Presenters;
using Velnelor.Desktop.Core.ViewModels;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Modules;

public class SettingsModule : ISettingsModule
{
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<SettingsModule>();
    /// <summary>
    /// Captured once in the constructor, so later calls to UpdateLastVersionSeen do not change what
    /// this instance compares against.
    /// </summary>
    private readonly string LastSeenVersionOnStartup;

    private readonly IConnectionStatusPresenter _connectionStatusPresenter;
    private readonly IVersionProvider _versionProvider;
    private readonly IStoreOptions _storeOptions;

    public SettingsModule(IConnectionStatusPresenter connectionStatusPresenter,
        IVersionProvider versionProvider, IStoreOptions storeOptions)
    {
        _connectionStatusPresenter = connectionStatusPresenter;
        _versionProvider = versionProvider;
        _storeOptions = storeOptions;

        // Make note of our last seen version at this time
        LastSeenVersionOnStartup = _storeOptions.OptionSettings.LastSeenVersion;
    }

    /// <summary>
    /// Always false, which makes the version comparison in CheckUserHasSeenOnboarding unreachable.
    /// </summary>
    public bool IsOnboardingRelevant
    {
        get
        {
            // HRD-58209 - disable onboarding experience
            return false;
        }
    }

    public SettingsViewModel GetSettings()
    {
        var connectionText = _connectionStatusPresenter.GetConnectionStatusText();
        var signedIn = _connectionStatusPresenter.SignedIn;
        var isConnected = _connectionStatusPresenter.IsConnected;
        var updateAvailable = CheckUpdateAvailable();
        var hasSeenOnboarding = CheckUserHasSeenOnboarding();
        return new SettingsViewModel
        {
            ConnectionText = connectionText,
            IsSignedIn = signedIn,
            IsConnected = isConnected,
            UpgradeAvailable = updateAvailable,
            HasSeenOnboarding = hasSeenOnboarding
        };
    }

    /// <summary>
    /// Has a side effect: while onboarding is off, every call stamps the current version as last
    /// seen.
    /// </summary>
    private bool CheckUserHasSeenOnboarding()
    {
        // while onboarding is disabled, dont show the onboarding dialog at all
        if (!IsOnboardingRelevant)
        {
            UpdateLastVersionSeen();
            return true;
        }

        // The Version constructor throws on a malformed string, so both the stored and the current
        // version must be dotted numeric strings.
        var currentVersion = new Version(_versionProvider.ApplicationFileVersion);
        _log.TraceFormat("OnboardingHandler currentVersion: {0}, LastSeenVersion: {1}",
            currentVersion, LastSeenVersionOnStartup);

        // Is this the first time we are seeing the onboarding screens, and therefore never seen the screen
        if (String.IsNullOrWhiteSpace(LastSeenVersionOnStartup))
        {
            // We mark first-time as seen onboarding, as will auto-update any way next time.
            return true;
        }

        // Have we upgraded since we last saw the onboarding screen, and therefore want to show it
        if (currentVersion > new Version(LastSeenVersionOnStartup))
        {
            // We have seen the onboarding flow, so update values
            UpdateLastVersionSeen();

            // User has NOT seen the screen
            return false;
        }

        // User has definitely seen the onboarding, and therefore there is NO need for them to see it.
        return true;
    }

    public void UpdateLastVersionSeen()
    {
        // We have seen the onboarding flow, so update values
        _storeOptions.OptionSettings.LastSeenVersion = _versionProvider.ApplicationFileVersion;
    }

    /// <summary>
    /// Always reports no update.
    /// </summary>
    public bool CheckUpdateAvailable()
    {
        return false;
    }
}
