using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Startup
{
    /// <summary>
    /// Interface for application startup service
    /// </summary>
    public interface IApplicationStartupService
    {
        /// <summary>
        /// Initializes the application asynchronously
        /// </summary>
        /// <returns>Task representing the startup operation</returns>
        Task<ApplicationStartupResult> InitializeApplicationAsync();

        /// <summary>
        /// Gets the current startup status
        /// </summary>
        /// <returns>Current startup status</returns>
        Task<ApplicationStartupStatus> GetStartupStatusAsync();
    }
}
