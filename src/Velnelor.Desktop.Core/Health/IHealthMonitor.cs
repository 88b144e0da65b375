using System.Threading;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Health
{
    /// <summary>
    /// Interface for health monitoring
    /// </summary>
    public interface IHealthMonitor : IDisposable
    {
        /// <summary>
        /// Gets the current overall health status
        /// </summary>
        HealthStatus OverallHealth { get; }

        /// <summary>
        /// Event raised when health status changes
        /// </summary>
        event EventHandler<HealthStatusChangedEventArgs>? HealthStatusChanged;

        /// <summary>
        /// Event raised when a specific health check fails
        /// </summary>
        event EventHandler<HealthCheckFailedEventArgs>? HealthCheckFailed;

        /// <summary>
        /// Registers a health check
        /// </summary>
        /// <param name="name">Health check name</param>
        /// <param name="healthCheck">Health check instance</param>
        /// <param name="options">Health check options</param>
        void RegisterHealthCheck(string name, IHealthCheck healthCheck, HealthCheckOptions? options = null);

        /// <summary>
        /// Unregisters a health check
        /// </summary>
        /// <param name="name">Health check name</param>
        void UnregisterHealthCheck(string name);

        /// <summary>
        /// Performs all registered health checks
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Health report</returns>
        Task<HealthReport> CheckHealthAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Performs a specific health check
        /// </summary>
        /// <param name="name">Health check name</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Health check result</returns>
        Task<HealthCheckResult> CheckHealthAsync(string name, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the current health status without running checks
        /// </summary>
        /// <returns>Current health report</returns>
        HealthReport GetCurrentHealth();

        /// <summary>
        /// Gets health check history
        /// </summary>
        /// <param name="timeRange">Time range to retrieve history for</param>
        /// <returns>Health history</returns>
        IEnumerable<HealthHistoryEntry> GetHealthHistory(TimeSpan timeRange);

        /// <summary>
        /// Starts continuous health monitoring
        /// </summary>
        /// <param name="interval">Monitoring interval</param>
        void StartMonitoring(TimeSpan interval);

        /// <summary>
        /// Stops health monitoring
        /// </summary>
        void StopMonitoring();

        /// <summary>
        /// Generates a diagnostic report
        /// </summary>
        /// <returns>Diagnostic information</returns>
        Task<string> GenerateDiagnosticsReportAsync();
    }
}
