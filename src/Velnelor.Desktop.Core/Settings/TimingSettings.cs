namespace Velnelor.Desktop.Core.Settings;

/// <summary>
/// Static timing settings that can be configured from application settings
/// </summary>
public static class TimingSettings
{
    /// <summary>
    /// Modal dialog wait delay in milliseconds
    /// </summary>
    public static int ModalDialogWaitTimeMs { get; set; } = 3000;
}
