namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Represents the different environments the application can run in
/// </summary>
public enum ConfigurationEnvironment
{
    /// <summary>
    /// Development environment - for local development
    /// </summary>
    Development,
    
    /// <summary>
    /// Testing environment - for QA and automated testing
    /// </summary>
    Testing,
    
    /// <summary>
    /// Staging environment - pre-production for final validation
    /// </summary>
    Staging,
    
    /// <summary>
    /// Production environment - live customer environment
    /// </summary>
    Production,
    
    /// <summary>
    /// Local environment - for local development overrides
    /// </summary>
    Local
}
