namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Outcome of a single key, type or schema validation. A warning is still valid: only an error
/// makes the result invalid.
/// </summary>
public class ValidationResult
{
    private ValidationResult(bool isValid, string? errorMessage, string? warningMessage)
    {
        IsValid = isValid;
        ErrorMessage = errorMessage;
        WarningMessage = warningMessage;
    }

    /// <summary>
    /// Gets a value indicating whether the validated value is acceptable.
    /// </summary>
    public bool IsValid { get; }

    /// <summary>
    /// Gets the error message; null unless the result is an error.
    /// </summary>
    public string? ErrorMessage { get; }

    /// <summary>
    /// Gets the warning message; null unless the result is a warning.
    /// </summary>
    public string? WarningMessage { get; }

    /// <summary>
    /// Creates a valid result with no messages.
    /// </summary>
    public static ValidationResult Success() => new(true, null, null);

    /// <summary>
    /// Creates an invalid result carrying the given error message.
    /// </summary>
    public static ValidationResult Error(string message) => new(false, message, null);

    /// <summary>
    /// Creates a valid result carrying the given warning message.
    /// </summary>
    public static ValidationResult Warning(string message) => new(true, null, message);
}
