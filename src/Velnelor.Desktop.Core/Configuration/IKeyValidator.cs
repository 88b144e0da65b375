namespace Velnelor.Desktop.Core.Configuration
{
    /// <summary>
    /// Interface for configuration key validators
    /// </summary>
    /// <typeparam name="T">Validated value type</typeparam>
    public interface IKeyValidator<in T> where T : class
    {
        /// <summary>
        /// Gets the configuration key this validator handles
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Validates the specified value
        /// </summary>
        /// <param name="value">Value to validate</param>
        /// <returns>Validation result</returns>
        ValidationResult Validate(T value);
    }
}
