using System.Threading;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Health
{
    /// <summary>
    /// Interface for health checks
    /// </summary>
    public interface IHealthCheck
    {
        /// <summary>
        /// Performs the health check
        /// </summary>
        /// <param name="context">Health check context</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Health check result</returns>
        Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default);
    }
}
