using Microsoft.Extensions.Configuration;
using System.Threading;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Configuration
{
    /// <summary>
    /// Interface for modern configuration service
    /// </summary>
    public interface IModernConfigurationService : IDisposable
    {
        /// <summary>
        /// Gets the configuration for the specified section
        /// </summary>
        /// <typeparam name="T">Configuration type</typeparam>
        /// <param name="key">Configuration key/section name</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Configuration object or null if not found</returns>
        Task<T?> GetAsync<T>(string key, CancellationToken cancellationToken = default) where T : class;

        /// <summary>
        /// Gets the configuration value for the specified key
        /// </summary>
        /// <typeparam name="T">Configuration type</typeparam>
        /// <param name="key">Configuration key</param>
        /// <param name="defaultValue">Default value if key not found</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Configuration value or default if not found</returns>
        Task<T?> GetValueAsync<T>(string key, T? defaultValue = default, CancellationToken cancellationToken = default) where T : struct;

        /// <summary>
        /// Gets the configuration value as string
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <param name="defaultValue">Default value if key not found</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Configuration value or default if not found</returns>
        Task<string?> GetStringAsync(string key, string? defaultValue = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the configuration value as boolean
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <param name="defaultValue">Default value if key not found</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Configuration value or default if not found</returns>
        Task<bool> GetBoolAsync(string key, bool defaultValue = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the configuration value as integer
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <param name="defaultValue">Default value if key not found</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Configuration value or default if not found</returns>
        Task<int> GetIntAsync(string key, int defaultValue = 0, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the configuration value as double
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <param name="defaultValue">Default value if key not found</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Configuration value or default if not found</returns>
        Task<double> GetDoubleAsync(string key, double defaultValue = 0, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sets a configuration value
        /// </summary>
        /// <typeparam name="T">Configuration type</typeparam>
        /// <param name="key">Configuration key</param>
        /// <param name="value">Configuration value</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task SetAsync<T>(string key, T value, CancellationToken cancellationToken = default);

        /// <summary>
        /// Removes a configuration value
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task RemoveAsync(string key, CancellationToken cancellationToken = default);

        /// <summary>
        /// Checks if a configuration key exists
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if the key exists</returns>
        Task<bool> ExistsAsync(string key, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all configuration keys
        /// </summary>
        /// <param name="pattern">Optional pattern to filter keys</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of configuration keys</returns>
        Task<IEnumerable<string>> GetKeysAsync(string pattern = "*", CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets configuration section
        /// </summary>
        /// <param name="sectionName">Section name</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Configuration section</returns>
        Task<IConfigurationSection?> GetSectionAsync(string sectionName, CancellationToken cancellationToken = default);

        /// <summary>
        /// Reloads configuration from source
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task ReloadAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Saves configuration to source
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task SaveAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Event raised when configuration changes
        /// </summary>
        event EventHandler<ConfigurationChangedEventArgs>? ConfigurationChanged;

        /// <summary>
        /// Gets the underlying configuration
        /// </summary>
        IConfiguration Configuration { get; }
    }
}
