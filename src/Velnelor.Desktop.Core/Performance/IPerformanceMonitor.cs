using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Performance
{
    /// <summary>
    /// Interface for performance monitoring and metrics collection
    /// </summary>
    public interface IPerformanceMonitor
    {
        /// <summary>
        /// Starts monitoring a specific operation
        /// </summary>
        /// <param name="operationName">Name of the operation to monitor</param>
        /// <param name="category">Category for grouping metrics</param>
        /// <returns>Performance operation handle</returns>
        IPerformanceOperation BeginOperation(string operationName, string category = "General");

        /// <summary>
        /// Records a performance metric
        /// </summary>
        /// <param name="metricName">Name of the metric</param>
        /// <param name="value">Metric value</param>
        /// <param name="unit">Unit of measurement</param>
        /// <param name="category">Category for grouping</param>
        void RecordMetric(string metricName, double value, string unit = "ms", string category = "General");

        /// <summary>
        /// Records memory usage at a specific point
        /// </summary>
        /// <param name="memoryBytes">Memory usage in bytes</param>
        /// <param name="context">Context description</param>
        void RecordMemoryUsage(long memoryBytes, string context = "General");

        /// <summary>
        /// Gets performance statistics
        /// </summary>
        /// <returns>Current performance statistics</returns>
        PerformanceStatistics GetStatistics();

        /// <summary>
        /// Gets performance metrics for a specific operation
        /// </summary>
        /// <param name="operationName">Name of the operation</param>
        /// <param name="timeWindow">Time window for metrics (null for all time)</param>
        /// <returns>List of matching metrics</returns>
        IEnumerable<PerformanceMetric> GetOperationHistory(string operationName, TimeSpan? timeWindow = null);

        /// <summary>
        /// Starts continuous performance monitoring
        /// </summary>
        /// <returns>Task representing the monitoring operation</returns>
        Task StartMonitoringAsync();

        /// <summary>
        /// Stops performance monitoring
        /// </summary>
        /// <returns>Task representing the stop operation</returns>
        Task StopMonitoringAsync();

        /// <summary>
        /// Sets performance alert thresholds
        /// </summary>
        /// <param name="metricName">Metric name to monitor</param>
        /// <param name="thresholdValue">Threshold value</param>
        void SetAlertThreshold(string metricName, double thresholdValue);

        /// <summary>
        /// Records a performance event
        /// </summary>
        /// <param name="eventName">Name of the event</param>
        /// <param name="category">Event category</param>
        void RecordEvent(string eventName, string category = "General");

        /// <summary>
        /// Event raised when performance threshold is exceeded
        /// </summary>
        event EventHandler<PerformanceAlertEventArgs>? PerformanceAlert;
    }
}
