using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Memory
{
    /// <summary>
    /// Interface for memory management and optimization
    /// </summary>
    public interface IMemoryManager
    {
        /// <summary>
        /// Gets current memory usage information
        /// </summary>
        /// <returns>Memory usage statistics</returns>
        MemoryUsageInfo GetCurrentUsage();

        /// <summary>
        /// Forces garbage collection and optimization
        /// </summary>
        /// <returns>Task representing the optimization operation</returns>
        Task<MemoryOptimizationResult> OptimizeAsync();

        /// <summary>
        /// Triggers garbage collection for specific generation
        /// </summary>
        /// <param name="generation">GC generation (0, 1, 2, or -1 for all)</param>
        void ForceGarbageCollection(int generation = -1);

        /// <summary>
        /// Sets memory pressure level
        /// </summary>
        /// <param name="level">Memory pressure level</param>
        void SetMemoryPressure(MemoryPressureLevel level);

        /// <summary>
        /// Starts continuous memory monitoring
        /// </summary>
        /// <returns>Task representing the monitoring operation</returns>
        Task StartMemoryMonitoringAsync();

        /// <summary>
        /// Stops memory monitoring
        /// </summary>
        /// <returns>Task representing the stop operation</returns>
        Task StopMemoryMonitoringAsync();

        /// <summary>
        /// Registers a component for memory optimization
        /// </summary>
        /// <param name="component">Component to optimize</param>
        void RegisterOptimizableComponent(IMemoryOptimizable component);

        /// <summary>
        /// Unregisters a component from memory optimization
        /// </summary>
        /// <param name="component">Component to unregister</param>
        void UnregisterOptimizableComponent(IMemoryOptimizable component);

        /// <summary>
        /// Event raised when memory pressure changes
        /// </summary>
        event EventHandler<MemoryPressureEventArgs>? MemoryPressureChanged;

        /// <summary>
        /// Event raised after optimization completes
        /// </summary>
        event EventHandler<MemoryOptimizationEventArgs>? OptimizationCompleted;
    }
}
