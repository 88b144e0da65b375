namespace Velnelor.Desktop.Core.Health;

/// <summary>
/// Event arguments for health check failure notifications.
/// </summary>
/// <remarks>
/// Provides details about specific health check failures for targeted alerting and troubleshooting.
/// </remarks>
public class HealthCheckFailedEventArgs : EventArgs
{
    /// <summary>
    /// The name of the failed health check.
    /// </summary>
    public string HealthCheckName { get; set; }

    /// <summary>
    /// The health check result that indicates failure.
    /// </summary>
    public HealthCheckResult Result { get; set; }

    /// <summary>
    /// Number of consecutive failures for this health check.
    /// </summary>
    public int ConsecutiveFailures { get; set; }

    /// <summary>
    /// The timestamp when the failure was detected.
    /// </summary>
    public DateTime Timestamp { get; set; }
}
