using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Configuration
{
    /// <summary>
    /// Interface for schema-based configuration validation
    /// </summary>
    public interface ISchemaValidator
    {
        /// <summary>
        /// Gets the schema name
        /// </summary>
        string SchemaName { get; }

        /// <summary>
        /// Validates configuration against the schema
        /// </summary>
        /// <param name="configuration">Configuration to validate</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Validation result</returns>
        Task<ValidationResult> ValidateAsync(IDictionary<string, string> configuration, CancellationToken cancellationToken = default);
    }
}
