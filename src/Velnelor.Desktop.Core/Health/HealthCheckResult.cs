namespace Velnelor.Desktop.Core.Health;

/// <summary>
/// Represents the result of a health check execution.
/// </summary>
/// <remarks>
/// Contains the health status, diagnostic information, and execution details
/// for monitoring and troubleshooting purposes.
/// </remarks>
public class HealthCheckResult
{
    /// <summary>
    /// Gets or sets the health status determined by the check.
    /// </summary>
    public HealthStatus Status { get; set; }

    /// <summary>
    /// Gets or sets a human-readable description of the health check result.
    /// </summary>
    /// <remarks>
    /// Provides context about the health status including any error details or warnings.
    /// </remarks>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the exception that occurred during health check execution.
    /// </summary>
    /// <remarks>
    /// Populated when the health check fails due to an unexpected exception.
    /// </remarks>
    public Exception Exception { get; set; }

    /// <summary>
    /// Gets or sets additional diagnostic data from the health check.
    /// </summary>
    /// <remarks>
    /// Can include metrics, configuration information, or other diagnostic details
    /// that help with troubleshooting and monitoring.
    /// </remarks>
    public IDictionary<string, object> Data { get; set; } = new Dictionary<string, object>();

    /// <summary>
    /// Gets or sets the duration of the health check execution.
    /// </summary>
    public TimeSpan Duration { get; set; }

    /// <summary>
    /// Gets or sets when the health check was executed.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Creates a healthy result.
    /// </summary>
    /// <param name="description">Optional description of the healthy state</param>
    /// <param name="data">Optional diagnostic data</param>
    /// <returns>Healthy result</returns>
    public static HealthCheckResult Healthy(string description = null, IDictionary<string, object> data = null)
    {
        // Data is never left null: a missing dictionary is replaced with an empty one, so callers
        // can index or enumerate it without a null check. Timestamp is stamped in UTC at creation,
        // not when the check started.
        return new HealthCheckResult
        {
            Status = HealthStatus.Healthy,
            Description = description,
            Data = data ?? new Dictionary<string, object>(),
            Timestamp = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Creates a degraded result.
    /// </summary>
    /// <param name="description">Description of the degraded state</param>
    /// <param name="exception">Optional exception that caused the degradation</param>
    /// <param name="data">Optional diagnostic data</param>
    /// <returns>Degraded result</returns>
    public static HealthCheckResult Degraded(string description = null, Exception exception = null, IDictionary<string, object> data = null)
    {
        // Description and exception are both optional, so a degraded result may carry neither;
        // consumers should not assume either is set.
        return new HealthCheckResult
        {
            Status = HealthStatus.Degraded,
            Description = description,
            Exception = exception,
            Data = data ?? new Dictionary<string, object>(),
            Timestamp = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Creates an unhealthy result.
    /// </summary>
    /// <param name="description">Description of the unhealthy state</param>
    /// <param name="exception">Optional exception that caused the failure</param>
    /// <param name="data">Optional diagnostic data</param>
    /// <returns>Unhealthy result</returns>
    public static HealthCheckResult Unhealthy(string description = null, Exception exception = null, IDictionary<string, object> data = null)
    {
        // Same shape as the degraded factory. Checks in this layer pass the caught exception here
        // so it reaches the result instead of being rethrown.
        return new HealthCheckResult
        {
            Status = HealthStatus.Unhealthy,
            Description = description,
            Exception = exception,
            Data = data ?? new Dictionary<string, object>(),
            Timestamp = DateTime.UtcNow
        };
    }
}
