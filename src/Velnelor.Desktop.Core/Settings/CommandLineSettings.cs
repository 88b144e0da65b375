namespace Velnelor.Desktop.Core.Settings;

/// <summary>
/// Static settings class to hold command line argument values
/// </summary>
public static class CommandLineSettings
{
    /// <summary>
    /// Whether to automatically start services without user interaction
    /// </summary>
    public static bool AutoStart { get; set; } = false;
}
