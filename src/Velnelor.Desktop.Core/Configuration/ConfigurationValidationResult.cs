namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Collected errors and warnings of a configuration validation run.
/// </summary>
public class ConfigurationValidationResult
{
    /// <summary>
    /// Gets or sets a value indicating whether the configuration passed; set by the validator
    /// once it has collected the errors.
    /// </summary>
    public bool IsValid { get; set; }

    /// <summary>
    /// Gets or sets the name of the validator that produced this result.
    /// </summary>
    public string ValidatorName { get; set; } = string.Empty;

    /// <summary>
    /// Gets the errors found.
    /// </summary>
    public List<ValidationError> Errors { get; set; } = new();

    /// <summary>
    /// Gets the warnings found.
    /// </summary>
    public List<ValidationWarning> Warnings { get; set; } = new();
}
