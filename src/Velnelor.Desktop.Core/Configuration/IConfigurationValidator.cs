using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Configuration
{
    /// <summary>
    /// Interface for configuration validation
    /// </summary>
    public interface IConfigurationValidator
    {
        /// <summary>
        /// Validates configuration data
        /// </summary>
        /// <param name="configuration">Configuration to validate</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Validation result</returns>
        Task<ConfigurationValidationResult> ValidateAsync(IDictionary<string, string> configuration, CancellationToken cancellationToken = default);

        /// <summary>
        /// Validates a specific configuration object
        /// </summary>
        /// <typeparam name="T">Configuration object type</typeparam>
        /// <param name="configurationObject">Configuration object to validate</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Validation result</returns>
        Task<ConfigurationValidationResult> ValidateAsync<T>(T configurationObject, CancellationToken cancellationToken = default) where T : class;

        /// <summary>
        /// Validates a single configuration key-value pair
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <param name="value">Configuration value</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Validation result</returns>
        Task<ConfigurationValidationResult> ValidateKeyAsync(string key, string value, CancellationToken cancellationToken = default);

        /// <summary>
        /// Registers a custom validator
        /// </summary>
        /// <typeparam name="T">Configuration object type</typeparam>
        /// <param name="validator">Validator instance</param>
        void RegisterValidator<T>(IKeyValidator<T> validator) where T : class;

        /// <summary>
        /// Registers a key-specific validator
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <param name="validator">Validation function</param>
        void RegisterKeyValidator(string key, Func<string, ValidationResult> validator);

        /// <summary>
        /// Registers a schema validator
        /// </summary>
        /// <param name="schemaValidator">Schema validator</param>
        void RegisterSchemaValidator(ISchemaValidator schemaValidator);
    }
}
