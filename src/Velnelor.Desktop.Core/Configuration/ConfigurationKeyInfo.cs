namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Metadata about one configuration key, as shown by the configuration management service.
/// </summary>
public class ConfigurationKeyInfo
{
    /// <summary>
    /// Gets or sets the configuration key (a colon path).
    /// </summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the stored value, encrypted or not.
    /// </summary>
    public string? Value { get; set; }

    /// <summary>
    /// Gets or sets the value to show; masked when the value is encrypted.
    /// </summary>
    public string? DisplayValue { get; set; }

    /// <summary>
    /// Gets or sets where the value came from.
    /// </summary>
    public string Source { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the data type inferred from the value.
    /// </summary>
    public string DataType { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a description of the key, if one is known.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Gets or sets the first validation error message, if the value is invalid.
    /// </summary>
    public string? ValidationError { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the value is encrypted.
    /// </summary>
    public bool IsEncrypted { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the key can not be changed.
    /// </summary>
    public bool IsReadOnly { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the value passed validation.
    /// </summary>
    public bool IsValid { get; set; }

    /// <summary>
    /// Gets or sets when the key was last modified (UTC).
    /// </summary>
    public DateTime LastModified { get; set; }
}
