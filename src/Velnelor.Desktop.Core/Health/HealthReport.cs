namespace Velnelor.Desktop.Core.Health;

/// <summary>
/// Comprehensive health report containing results from all health checks.
/// </summary>
/// <remarks>
/// Aggregates health check results and provides an overall application health assessment
/// for monitoring, alerting, and diagnostic purposes.
/// </remarks>
public class HealthReport
{
    /// <summary>
    /// Gets or sets the overall health status derived from all health checks.
    /// </summary>
    /// <remarks>
    /// This is typically the worst status among all individual health check results,
    /// providing a quick assessment of application health.
    /// </remarks>
    public HealthStatus Status { get; set; }

    /// <summary>
    /// Gets the individual health check results mapped by health check name.
    /// </summary>
    /// <remarks>
    /// Contains detailed results from each individual health check for granular
    /// health assessment and troubleshooting.
    /// </remarks>
    public IDictionary<string, HealthCheckResult> Entries { get; set; } = new Dictionary<string, HealthCheckResult>();

    /// <summary>
    /// Gets the total duration of all health check executions.
    /// </summary>
    public TimeSpan TotalDuration { get; set; }

    /// <summary>
    /// Gets the timestamp when this health report was generated.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Initializes a new instance of the HealthReport class.
    /// </summary>
    public HealthReport()
    {
        // The timestamp is taken in UTC when the report object is built. A report filled in later
        // still carries its construction time, not the time the last entry was added.
        Timestamp = DateTime.UtcNow;
    }
}
