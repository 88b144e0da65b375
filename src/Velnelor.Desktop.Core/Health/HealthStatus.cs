namespace Velnelor.Desktop.Core.Health
{
    /// <summary>
    /// Represents the health status of a component
    /// </summary>
    public enum HealthStatus
    {
        /// <summary>
        /// Component is working correctly
        /// </summary>
        Healthy,
        
        /// <summary>
        /// Component has some issues but is still functional
        /// </summary>
        Degraded,
        
        /// <summary>
        /// Component is not working properly
        /// </summary>
        Unhealthy
    }
}
