/*
 * Plain view model of settings state: connection text and flags for sign-in, connection, upgrade
 * availability and onboarding.
 */
namespace Velnelor.Desktop.Core.ViewModels
{
    public class SettingsViewModel
    {
        public string ConnectionText { get; set; }
        public bool IsSignedIn { get; set; }
        public bool IsConnected { get; set; }
        public bool UpgradeAvailable { get; set; }
        public bool HasSeenOnboarding { get; set; }
    }
}
