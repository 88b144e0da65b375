namespace Velnelor.Desktop.Core.Health;

/// <summary>
/// Event arguments for health status change notifications.
/// </summary>
/// <remarks>
/// Provides details about health status transitions for monitoring and alerting purposes.
/// </remarks>
public class HealthStatusChangedEventArgs : EventArgs
{
    /// <summary>
    /// The previous health status.
    /// </summary>
    public HealthStatus PreviousStatus { get; set; }

    /// <summary>
    /// The current health status.
    /// </summary>
    public HealthStatus CurrentStatus { get; set; }

    /// <summary>
    /// The health report associated with the status change.
    /// </summary>
    public HealthReport HealthReport { get; set; }

    /// <summary>
    /// The timestamp of the status change.
    /// </summary>
    public DateTime Timestamp { get; set; }
}
