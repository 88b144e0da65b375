/*
 * Plain data carriers for the performance monitor. PerformanceStatistics is the summary that
 * GetStatistics fills, and it holds one CategoryStatistics per category name. PerformanceMetric is
 * a single recorded value kept in the monitor's bounded queue. PerformanceAlertEventArgs carries
 * the payload of a slow-operation or high-memory alert.
 */
namespace Velnelor.Desktop.Core.Performance
{
    public class PerformanceStatistics
    {
        public DateTime GeneratedAt { get; set; }
        public TimeSpan ApplicationUptime { get; set; }
        public long TotalMemoryUsage { get; set; }
        /// <summary>
        /// Mean of the held millisecond metrics whose name contains "Startup"; it stays 0 when
        /// there are none.
        /// </summary>
        public double AverageStartupTime { get; set; }
        public Dictionary<string, CategoryStatistics> CategoryStats { get; set; } = new();
        /// <summary>
        /// Set from the number of metrics currently queued, so it counts values of every unit, not
        /// only timed operations, and it never exceeds 10000.
        /// </summary>
        public int TotalOperations { get; set; }
        public List<string> RecentAlerts { get; set; } = new();
    }

    public class CategoryStatistics
    {
        public string CategoryName { get; set; }
        public int OperationCount { get; set; }
        public double AverageExecutionTime { get; set; }
        public double MaxExecutionTime { get; set; }
        public double MinExecutionTime { get; set; }
        public DateTime LastOperationTime { get; set; }
    }

    public class PerformanceMetric
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public double Value { get; set; }
        public string Unit { get; set; } // ms, bytes, count, etc.
        public DateTime Timestamp { get; set; }
        public Dictionary<string, object> Metadata { get; set; } = new();
    }

    public class PerformanceAlertEventArgs : EventArgs
    {
        public string AlertType { get; set; }
        public string Message { get; set; }
        public string OperationName { get; set; }
        public double ThresholdValue { get; set; }
        public double ActualValue { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
