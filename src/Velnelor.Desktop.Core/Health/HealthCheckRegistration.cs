namespace Velnelor.Desktop.Core.Health;

/// <summary>
/// Represents a registered health check with its configuration.
/// </summary>
/// <remarks>
/// Contains all information about a health check including its implementation,
/// execution options, and registration time for scheduling and management.
/// </remarks>
public class HealthCheckRegistration
{
    /// <summary>
    /// Gets or sets the unique name/identifier of the health check.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the health check implementation instance.
    /// </summary>
    public IHealthCheck HealthCheck { get; set; }

    /// <summary>
    /// Gets or sets the configuration options for this health check.
    /// </summary>
    public HealthCheckOptions Options { get; set; }

    /// <summary>
    /// Gets or sets when this health check was registered.
    /// </summary>
    public DateTime RegisteredAt { get; set; }
}
