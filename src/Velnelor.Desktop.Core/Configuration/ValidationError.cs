namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// A validation failure for one configuration key.
/// </summary>
public class ValidationError
{
    /// <summary>
    /// Gets or sets the configuration key, or "Schema"/"System" for failures not tied to one key.
    /// </summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the error message.
    /// </summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the name of the validator that reported the error.
    /// </summary>
    public string ValidatorName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the value that failed validation, when known.
    /// </summary>
    public string? Value { get; set; }
}
