namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Summary of the current configuration: environment, providers and key counts.
/// </summary>
public class ConfigurationManagementInfo
{
    /// <summary>
    /// Gets or sets the current environment name.
    /// </summary>
    public string CurrentEnvironment { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the supported environment names.
    /// </summary>
    public IEnumerable<string> Environments { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Gets or sets the names of the configuration providers.
    /// </summary>
    public string[] Providers { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Gets or sets the number of keys.
    /// </summary>
    public int TotalKeys { get; set; }

    /// <summary>
    /// Gets or sets the number of keys whose values passed validation.
    /// </summary>
    public int ValidKeys { get; set; }

    /// <summary>
    /// Gets or sets the number of keys whose values failed validation.
    /// </summary>
    public int InvalidKeys { get; set; }

    /// <summary>
    /// Gets or sets the number of keys holding encrypted values.
    /// </summary>
    public int EncryptedKeys { get; set; }

    /// <summary>
    /// Gets or sets when the configuration was last reloaded (UTC).
    /// </summary>
    public DateTime LastReload { get; set; }
}
