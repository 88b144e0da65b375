namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Event arguments for a change in the modern configuration service.
/// </summary>
public class ConfigurationChangedEventArgs : EventArgs
{
    /// <summary>
    /// Gets or sets the changed configuration key.
    /// </summary>
    public string Key { get; set; } = string.Empty;
}
