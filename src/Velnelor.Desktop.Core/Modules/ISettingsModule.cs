/*
 * Returns a SettingsViewModel, records the last version seen, and exposes a read-only onboarding
 * relevance flag.
 */
using Velnelor.Desktop.Core.ViewModels;

namespace Velnelor.Desktop.Core.Modules
{
    public interface ISettingsModule
    {
        SettingsViewModel GetSettings();
        void UpdateLastVersionSeen();
        bool IsOnboardingRelevant { get; }
    }
}
