namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Represents the different types of operations performed on configuration values
/// </summary>
public enum ConfigurationChangeOperation
{
    /// <summary>
    /// A new configuration value was added
    /// </summary>
    Added,
    
    /// <summary>
    /// An existing configuration value was updated
    /// </summary>
    Updated,
    
    /// <summary>
    /// A configuration value was deleted
    /// </summary>
    Deleted,
    
    /// <summary>
    /// Configuration values were imported from a source
    /// </summary>
    Imported,
    
    /// <summary>
    /// Configuration values were restored from a backup
    /// </summary>
    Restored
}
