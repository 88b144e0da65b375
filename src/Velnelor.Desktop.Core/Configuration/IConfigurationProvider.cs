using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Configuration
{
    /// <summary>
    /// Interface for configuration providers
    /// </summary>
    public interface IConfigurationProvider : IDisposable
    {
        /// <summary>
        /// Gets the provider name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the provider priority (higher values take precedence)
        /// </summary>
        int Priority { get; }

        /// <summary>
        /// Gets whether the provider supports hot-reload
        /// </summary>
        bool SupportsHotReload { get; }

        /// <summary>
        /// Gets whether the provider is read-only
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// Initializes the provider
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Success status</returns>
        Task<bool> InitializeAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Loads configuration data
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Configuration data as key-value pairs</returns>
        Task<IDictionary<string, string>> LoadAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Saves configuration data
        /// </summary>
        /// <param name="data">Configuration data to save</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task SaveAsync(IDictionary<string, string> data, CancellationToken cancellationToken = default);

        /// <summary>
        /// Forces a reload of configuration data
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task ReloadAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Checks if the configuration source is available
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if available</returns>
        Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Event raised when configuration data changes
        /// </summary>
        event EventHandler<ConfigurationDataChangedEventArgs>? DataChanged;
    }
}
