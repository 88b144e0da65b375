using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Memory
{
    /// <summary>
    /// Interface for components that can be memory optimized
    /// </summary>
    public interface IMemoryOptimizable
    {
        /// <summary>
        /// Gets the component name
        /// </summary>
        string ComponentName { get; }

        /// <summary>
        /// Gets the component's current memory usage in bytes
        /// </summary>
        long EstimatedMemoryUsage { get; }

        /// <summary>
        /// Performs memory optimization for this component
        /// </summary>
        /// <returns>Task representing the optimization operation</returns>
        Task<long> OptimizeMemoryAsync();

        /// <summary>
        /// Handles low memory situations
        /// </summary>
        /// <returns>Task representing the low memory handling</returns>
        Task HandleLowMemoryAsync();
    }
}
