namespace Velnelor.Desktop.Core.Health;

/// <summary>
/// Represents a single health check result for historical tracking purposes.
/// </summary>
/// <remarks>
/// Used by the health check service to maintain historical records of health check results
/// for trending analysis and troubleshooting purposes.
/// </remarks>
public class HealthHistoryEntry
{
    /// <summary>
    /// The timestamp when the health check was executed.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// The health status result.
    /// </summary>
    public HealthStatus Status { get; set; }

    /// <summary>
    /// The name of the health check that produced this result.
    /// </summary>
    public string HealthCheckName { get; set; }

    /// <summary>
    /// Optional description providing details about the health check result.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Duration of the health check execution.
    /// </summary>
    public TimeSpan Duration { get; set; }

    /// <summary>
    /// Optional diagnostic data collected during the health check.
    /// </summary>
    public IDictionary<string, object> Data { get; set; } = new Dictionary<string, object>();
}
