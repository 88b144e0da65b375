using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Configuration
{
    /// <summary>
    /// Interface for environment-specific configuration providers
    /// </summary>
    public interface IEnvironmentConfigurationProvider
    {
        /// <summary>
        /// Gets the current environment name
        /// </summary>
        string CurrentEnvironment { get; }

        /// <summary>
        /// Gets available environments
        /// </summary>
        IEnumerable<string> SupportedEnvironments { get; }

        /// <summary>
        /// Gets configuration for specific environment
        /// </summary>
        /// <param name="environment">Environment name</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Environment-specific configuration</returns>
        Task<IDictionary<string, string>> GetEnvironmentConfigurationAsync(string environment, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sets the current environment
        /// </summary>
        /// <param name="environment">Environment name</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Success status</returns>
        Task<bool> SetEnvironmentAsync(string environment, CancellationToken cancellationToken = default);

        /// <summary>
        /// Checks if environment is supported
        /// </summary>
        /// <param name="environment">Environment name</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if environment is supported</returns>
        Task<bool> IsEnvironmentSupportedAsync(string environment, CancellationToken cancellationToken = default);

        /// <summary>
        /// Event raised when environment changes
        /// </summary>
        event EventHandler<EnvironmentChangedEventArgs>? EnvironmentChanged;
    }
}
