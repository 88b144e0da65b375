namespace Velnelor.Desktop.Core.Health;

/// <summary>
/// Context information passed to health checks during execution.
/// </summary>
/// <remarks>
/// Provides metadata and configuration for health check execution including
/// registration information and additional context data for check implementations.
/// </remarks>
public class HealthCheckContext
{
    /// <summary>
    /// Gets or sets the health check registration associated with this context.
    /// </summary>
    public HealthCheckRegistration Registration { get; set; }

    /// <summary>
    /// Gets additional context data for health check execution.
    /// </summary>
    /// <remarks>
    /// Dictionary containing context-specific information that health checks
    /// can use to perform their assessments.
    /// </remarks>
    public IDictionary<string, object> Data { get; } = new Dictionary<string, object>();
}
