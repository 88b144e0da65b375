namespace Velnelor.Desktop.Core.Health;

/// <summary>
/// Configuration options for individual health check execution.
/// </summary>
/// <remarks>
/// Controls timeout, retry behavior, and criticality settings for health checks.
/// </remarks>
public class HealthCheckOptions
{
    /// <summary>
    /// Gets or sets the timeout for health check execution.
    /// </summary>
    /// <remarks>
    /// Health checks that exceed this timeout will be cancelled and marked as timed out.
    /// Defaults to 30 seconds.
    /// </remarks>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Gets or sets the minimum interval between health check executions.
    /// </summary>
    /// <remarks>
    /// Prevents health checks from being executed too frequently.
    /// Defaults to 1 minute.
    /// </remarks>
    public TimeSpan MinInterval { get; set; } = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Gets or sets the number of consecutive failures before marking as critical.
    /// </summary>
    /// <remarks>
    /// Defaults to 3 failures.
    /// </remarks>
    public int FailureThreshold { get; set; } = 3;

    /// <summary>
    /// Gets or sets tags associated with this health check.
    /// </summary>
    /// <remarks>
    /// Tags can be used to group and filter health checks for different scenarios.
    /// </remarks>
    public string[] Tags { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Gets or sets whether this health check is critical for application operation.
    /// </summary>
    /// <remarks>
    /// Critical health checks that fail will trigger CriticalFailure status.
    /// Defaults to true.
    /// </remarks>
    public bool IsCritical { get; set; } = true;
}
