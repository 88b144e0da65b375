namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Represents the type of configuration change that occurred
/// </summary>
public enum ConfigurationChangeType
{
    /// <summary>
    /// A new configuration value was added
    /// </summary>
    Added,
    
    /// <summary>
    /// An existing configuration value was modified
    /// </summary>
    Modified,
    
    /// <summary>
    /// A configuration value was removed
    /// </summary>
    Removed,
    
    /// <summary>
    /// Configuration was completely reloaded
    /// </summary>
    Reloaded
}
