namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// A validation warning for one configuration key; it does not make the result invalid.
/// </summary>
public class ValidationWarning
{
    /// <summary>
    /// Gets or sets the configuration key, or "Schema" for warnings not tied to one key.
    /// </summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the warning message.
    /// </summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the name of the validator that reported the warning.
    /// </summary>
    public string ValidatorName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the value that was warned about, when known.
    /// </summary>
    public string? Value { get; set; }
}
