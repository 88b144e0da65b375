using Microsoft.Extensions.Configuration;
using System.Threading;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Configuration
{
    /// <summary>
    /// Interface for configuration management service
    /// </summary>
    public interface IConfigurationManagementService
    {
        /// <summary>
        /// Gets configuration information with change tracking
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Configuration information</returns>
        Task<ConfigurationManagementInfo> GetConfigurationInfoAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all configuration keys with metadata
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Collection of key information</returns>
        Task<IEnumerable<ConfigurationKeyInfo>> GetAllKeysAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets information about a specific configuration key
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Key information</returns>
        Task<ConfigurationKeyInfo?> GetKeyInfoAsync(string key, CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates a configuration key
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <param name="value">New value</param>
        /// <param name="encrypt">Whether to encrypt the value</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Success status</returns>
        Task<bool> UpdateKeyAsync(string key, string value, bool encrypt = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes a configuration key
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Success status</returns>
        Task<bool> DeleteKeyAsync(string key, CancellationToken cancellationToken = default);

        /// <summary>
        /// Imports configuration from a dictionary
        /// </summary>
        /// <param name="configuration">Configuration to import</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Success status</returns>
        Task<bool> ImportConfigurationAsync(IDictionary<string, string> configuration, CancellationToken cancellationToken = default);

        /// <summary>
        /// Exports configuration to a dictionary
        /// </summary>
        /// <param name="includeEncrypted">Whether to include encrypted values</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Exported configuration</returns>
        Task<IDictionary<string, string>?> ExportConfigurationAsync(bool includeEncrypted = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a backup of the configuration
        /// </summary>
        /// <param name="backupPath">Backup file path</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Success status</returns>
        Task<bool> BackupConfigurationAsync(string backupPath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Restores configuration from a backup
        /// </summary>
        /// <param name="backupPath">Backup file path</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Success status</returns>
        Task<bool> RestoreConfigurationAsync(string backupPath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Validates the current configuration
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Validation success status</returns>
        Task<bool> ValidateConfigurationAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Reloads configuration from all sources
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task ReloadConfigurationAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Event raised when configuration changes
        /// </summary>
        event EventHandler<ConfigurationManagementEventArgs>? ConfigurationChanged;
    }
}
