using Microsoft.Extensions.Configuration;
using System.Threading;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Configuration
{
    /// <summary>
    /// Interface for configuration hot-reload service
    /// </summary>
    public interface IConfigurationHotReloadService : IDisposable
    {
        /// <summary>
        /// Gets whether hot-reload is enabled
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Gets or sets the polling interval for configuration changes
        /// </summary>
        TimeSpan CheckInterval { get; set; }

        /// <summary>
        /// Starts the hot-reload service
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task StartAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Stops the hot-reload service
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task StopAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Forces a manual reload of configuration
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task ReloadNowAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Event raised when configuration is reloaded
        /// </summary>
        event EventHandler<ConfigurationHotReloadEventArgs>? ConfigurationReloaded;

        /// <summary>
        /// Event raised when configuration reload fails
        /// </summary>
        event EventHandler<ConfigurationHotReloadErrorEventArgs>? ReloadError;
    }
}
