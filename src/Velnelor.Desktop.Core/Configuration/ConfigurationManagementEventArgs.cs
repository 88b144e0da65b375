namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Event arguments for a change made through the configuration management service.
/// </summary>
public class ConfigurationManagementEventArgs : EventArgs
{
    /// <summary>
    /// Gets or sets the changed key, or a marker such as "BULK_IMPORT" for bulk operations.
    /// </summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the value before the change; null if there was none.
    /// </summary>
    public string? OldValue { get; set; }

    /// <summary>
    /// Gets or sets the value after the change; null if the key was deleted.
    /// </summary>
    public string? NewValue { get; set; }

    /// <summary>
    /// Gets or sets what made the change.
    /// </summary>
    public string Source { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the kind of change.
    /// </summary>
    public ConfigurationChangeOperation Operation { get; set; }
}
