/*
 * Collects timing, memory, CPU and GC measurements in a bounded in-memory queue and raises alerts
 * when a timing exceeds one second or a memory reading exceeds 500 MB. Callers either record
 * values directly with RecordMetric or time a block by disposing the PerformanceOperation returned
 * from BeginOperation, which sends its duration back through the internal RecordMetric overload.
 * Each value is queued, millisecond values are also kept in a per-name list of the last 100, and
 * thresholds are then checked on the recording thread. A timer samples process figures every 30
 * seconds, but it records nothing until StartMonitoringAsync sets the monitoring flag.
 * GetStatistics and GetOperationHistory compute their results on demand from whatever the queue
 * holds at that moment.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Performance
{

    /// <summary>
    /// Main performance monitoring service implementation
    /// </summary>
    public class PerformanceMonitor : IPerformanceMonitor, IDisposable
    {
        private readonly ILogger<PerformanceMonitor> _logger;
        /// <summary>
        /// The latest MaxMetrics metrics; the oldest are dropped as new ones arrive.
        /// </summary>
        private readonly ConcurrentQueue<PerformanceMetric> _metrics;
        private const int MaxMetrics = 10000;
        /// <summary>
        /// Holds the last 100 millisecond values for each metric name. Each list is locked on
        /// itself while it is changed, because the concurrent dictionary only guards its own slots
        /// and not the lists inside them.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<double>> _operationTimes;
        /// <summary>
        /// Calls MonitorSystemMetrics once right after construction and then every 30 seconds.
        /// Dispose stops it.
        /// </summary>
        private readonly Timer _systemMonitorTimer;
        private readonly DateTime _startTime;
        /// <summary>
        /// Process handle kept for the monitor's lifetime, so each timer tick reads the working set
        /// and processor time from it. Dispose releases it.
        /// </summary>
        private readonly Process _currentProcess;

        // Performance thresholds
        private readonly double _slowOperationThresholdMs = 1000; // 1 second
        /// <summary>
        /// 500 * 1024 * 1024 = 524,288,000 bytes. The product still fits in an int before it is
        /// widened to long.
        /// </summary>
        private readonly long _highMemoryThresholdBytes = 500 * 1024 * 1024; // 500MB
        /// <summary>
        /// Volatile because the timer callback reads it on a thread-pool thread while
        /// Start/StopMonitoringAsync write it from the caller's thread. It starts false, so timer
        /// ticks do nothing until monitoring is started.
        /// </summary>
        private volatile bool _isMonitoring;

        /// <summary>
        /// Raised synchronously on whichever thread recorded the offending value, including the
        /// timer thread. Handlers finish before the recording call returns.
        /// </summary>
        public event EventHandler<PerformanceAlertEventArgs> PerformanceAlert;

        public PerformanceMonitor(ILogger<PerformanceMonitor> logger)
        {
            _logger = logger;
            _metrics = new ConcurrentQueue<PerformanceMetric>();
            _operationTimes = new ConcurrentDictionary<string, List<double>>();
            _startTime = DateTime.UtcNow;
            _currentProcess = Process.GetCurrentProcess();

            // Start system monitoring
            _systemMonitorTimer = new Timer(MonitorSystemMetrics, null, TimeSpan.Zero, TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Timing starts at this call, but nothing is recorded until the returned operation is
        /// disposed.
        /// </summary>
        public IPerformanceOperation BeginOperation(string operationName, string category = "General")
        {
            return new PerformanceOperation(operationName, category, this);
        }

        /// <summary>
        /// Unit defaults to "ms", which also puts the value through the per-name history and the
        /// slow-operation check.
        /// </summary>
        public void RecordMetric(string metricName, double value, string unit = "ms", string category = "General")
        {
            RecordMetric(metricName, value, unit, category, null);
        }

        /// <summary>
        /// Every recording path goes through here in a fixed order: queue the metric, trim the
        /// queue, track millisecond history, check thresholds, then log.
        /// </summary>
        internal void RecordMetric(string metricName, double value, string unit, string category, IDictionary<string, object> metadata)
        {
            var metric = new PerformanceMetric
            {
                Name = metricName,
                Category = category,
                Value = value,
                Unit = unit,
                Timestamp = DateTime.UtcNow
            };

            // The entries are copied into a new dictionary, so later changes to the caller's
            // dictionary do not alter the stored metric.
            if (metadata != null)
                metric.Metadata = new Dictionary<string, object>(metadata);

            _metrics.Enqueue(metric);
            // The count check and the dequeue are separate steps. With concurrent writers the loop
            // may remove more than one item, and it stops once the count is at or below 10000.
            while (_metrics.Count > MaxMetrics)
                _metrics.TryDequeue(out _);

            // Track operation times for slow operation detection
            if (unit == "ms")
            {
                // The first value for a name creates a one-element list. Later values are appended
                // under a lock on that list, and the oldest is dropped once the list passes 100,
                // e.g. the 101st value evicts the 1st.
                _operationTimes.AddOrUpdate(
                    metricName,
                    new List<double> { value },
                    (key, existing) =>
                    {
                        lock (existing)
                        {
                            existing.Add(value);
                            // Keep only last 100 measurements
                            if (existing.Count > 100)
                                existing.RemoveAt(0);
                        }
                        return existing;
                    });
            }

            // Check for performance thresholds
            CheckPerformanceThresholds(metricName, value, unit);

            _logger.LogDebug("Recorded performance metric: {MetricName} = {Value} {Unit} (Category: {Category})",
                metricName, value, unit, category);
        }

        /// <summary>
        /// Recorded as Memory_&lt;context&gt; in category Memory with unit "bytes", so the
        /// slow-operation check ignores it and the 500 MB check is made here instead. Example:
        /// 600,000,000 bytes exceeds 524,288,000, and integer division by 1,048,576 makes the
        /// message report 572MB.
        /// </summary>
        public void RecordMemoryUsage(long memoryBytes, string context = "General")
        {
            RecordMetric($"Memory_{context}", memoryBytes, "bytes", "Memory");

            if (memoryBytes > _highMemoryThresholdBytes)
            {
                FirePerformanceAlert("HighMemoryUsage",
                    $"High memory usage detected in {context}: {memoryBytes / (1024 * 1024)}MB",
                    context, _highMemoryThresholdBytes, memoryBytes);
            }
        }

        public PerformanceStatistics GetStatistics()
        {
            // Built from a snapshot of the queue. TotalMemoryUsage is the GC's managed heap
            // estimate, read without forcing a collection.
            var stats = new PerformanceStatistics
            {
                GeneratedAt = DateTime.UtcNow,
                ApplicationUptime = DateTime.UtcNow - _startTime,
                TotalMemoryUsage = GC.GetTotalMemory(false),
                TotalOperations = _metrics.Count
            };

            // Calculate category statistics
            var categoryGroups = _metrics.GroupBy(m => m.Category);
            foreach (var group in categoryGroups)
            {
                var timingMetrics = group.Where(m => m.Unit == "ms").ToList();
                // A category with no millisecond metrics gets no entry in CategoryStats, e.g.
                // Memory (bytes) or GC (counts).
                if (timingMetrics.Any())
                {
                    // CPU_TotalTime is recorded in ms, so the CPU category also appears here, with
                    // cumulative processor time treated as an execution time.
                    stats.CategoryStats[group.Key] = new CategoryStatistics
                    {
                        CategoryName = group.Key,
                        OperationCount = timingMetrics.Count,
                        AverageExecutionTime = timingMetrics.Average(m => m.Value),
                        MaxExecutionTime = timingMetrics.Max(m => m.Value),
                        MinExecutionTime = timingMetrics.Min(m => m.Value),
                        LastOperationTime = timingMetrics.Max(m => m.Timestamp)
                    };
                }
            }

            // Calculate startup time
            var startupMetrics = _metrics.Where(m => m.Name.Contains("Startup") && m.Unit == "ms").ToList();
            // The name match is a case-sensitive substring test: "App_Startup" matches,
            // "app_startup" does not.
            if (startupMetrics.Any())
            {
                stats.AverageStartupTime = startupMetrics.Average(m => m.Value);
            }

            return stats;
        }

        /// <summary>
        /// The name comparison ignores case, the window defaults to one hour, and results come
        /// newest first. The query is lazy, so the queue is read when the caller enumerates the
        /// result, not when this method returns.
        /// </summary>
        public IEnumerable<PerformanceMetric> GetOperationHistory(string operationName, TimeSpan? timeWindow = null)
        {
            var window = timeWindow ?? TimeSpan.FromHours(1);
            var cutoff = DateTime.UtcNow - window;

            return _metrics
                .Where(m => m.Name.Equals(operationName, StringComparison.OrdinalIgnoreCase) && m.Timestamp >= cutoff)
                .OrderByDescending(m => m.Timestamp);
        }

        /// <summary>
        /// Only sets the flag; the timer keeps running and checks the flag on each tick.
        /// </summary>
        public async Task StartMonitoringAsync()
        {
            _isMonitoring = true;
            _logger.LogInformation("Advanced performance monitoring started");
            await Task.CompletedTask;
        }

        public async Task StopMonitoringAsync()
        {
            _isMonitoring = false;
            _logger.LogInformation("Advanced performance monitoring stopped");
            await Task.CompletedTask;
        }

        public void SetAlertThreshold(string metricName, double thresholdValue)
        {
            _logger.LogDebug("Setting alert threshold for {MetricName}: {Threshold}", metricName, thresholdValue);
        }

        /// <summary>
        /// Stored with value 1 and unit "event", so it joins no per-name timing list and cannot
        /// raise a slow-operation alert.
        /// </summary>
        public void RecordEvent(string eventName, string category = "General")
        {
            _logger.LogDebug("Performance event: {EventName} in category {Category}", eventName, category);
            RecordMetric(eventName, 1, "event", category);
        }

        /// <summary>
        /// Runs on a thread-pool thread. Any exception, including one thrown by an alert handler,
        /// is logged here rather than allowed to escape the timer callback.
        /// </summary>
        private void MonitorSystemMetrics(object state)
        {
            if (!_isMonitoring)
                return;

            try
            {
                // Record memory usage
                var workingSet = _currentProcess.WorkingSet64;
                var totalMemory = GC.GetTotalMemory(false);

                // Both readings go through RecordMemoryUsage, so either one can raise a
                // HighMemoryUsage alert.
                RecordMemoryUsage(workingSet, "WorkingSet");
                RecordMemoryUsage(totalMemory, "Managed");

                // Record CPU usage
                var cpuUsage = _currentProcess.TotalProcessorTime;
                // This is cumulative processor time since the process started, not time per
                // interval. Because it is recorded with unit ms, it goes through the same history
                // and threshold checks as operation timings.
                RecordMetric("CPU_TotalTime", cpuUsage.TotalMilliseconds, "ms", "CPU");

                // Record GC information
                var gen0Collections = GC.CollectionCount(0);
                var gen1Collections = GC.CollectionCount(1);
                var gen2Collections = GC.CollectionCount(2);

                // GC counts are cumulative since the process started, so the collections in one
                // interval are the difference between consecutive samples.
                RecordMetric("GC_Gen0Collections", gen0Collections, "count", "GC");
                RecordMetric("GC_Gen1Collections", gen1Collections, "count", "GC");
                RecordMetric("GC_Gen2Collections", gen2Collections, "count", "GC");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error monitoring system metrics");
            }
        }

        /// <summary>
        /// Only millisecond values are compared. The test is strictly greater than, so exactly 1000
        /// ms raises no alert.
        /// </summary>
        private void CheckPerformanceThresholds(string metricName, double value, string unit)
        {
            // Check for slow operations
            if (unit == "ms" && value > _slowOperationThresholdMs)
            {
                FirePerformanceAlert("SlowOperation",
                    $"Slow operation detected: {metricName} took {value}ms",
                    metricName, _slowOperationThresholdMs, value);
            }
        }

        private void FirePerformanceAlert(string alertType, string message, string operationName, double threshold, double actual)
        {
            var alertArgs = new PerformanceAlertEventArgs
            {
                AlertType = alertType,
                Message = message,
                OperationName = operationName,
                ThresholdValue = threshold,
                ActualValue = actual,
                Timestamp = DateTime.UtcNow
            };

            // Logs before invoking handlers, so the warning is written even if a handler throws.
            // Outside the timer path, such an exception propagates to the call that recorded the
            // value.
            _logger.LogWarning("Performance alert: {AlertType} - {Message}", alertType, message);
            PerformanceAlert?.Invoke(this, alertArgs);
        }

        /// <summary>
        /// Releases the timer and the process handle. Metrics already queued remain readable
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            _systemMonitorTimer?.Dispose();
            _currentProcess?.Dispose();
        }
    }

    /// <summary>
    /// Performance operation implementation
    /// </summary>
    internal class PerformanceOperation : IPerformanceOperation, IDisposable
    {
        private readonly PerformanceMonitor _monitor;
        private readonly Stopwatch _stopwatch;
        private readonly Dictionary<string, object> _metadata;
        private readonly List<string> _checkpoints;
        /// <summary>
        /// Makes Dispose run its recording only once per operation.
        /// </summary>
        private bool _disposed = false;

        public string OperationName { get; }
        public string Category { get; }
        public DateTime StartTime { get; }

        public PerformanceOperation(string operationName, string category, PerformanceMonitor monitor)
        {
            OperationName = operationName;
            Category = category;
            _monitor = monitor;
            _stopwatch = Stopwatch.StartNew();
            StartTime = DateTime.UtcNow;
            _metadata = new Dictionary<string, object>();
            _checkpoints = new List<string>();
        }

        public void AddMetadata(string key, object value)
        {
            _metadata[key] = value;
        }

        /// <summary>
        /// The checkpoint time is measured from the start of the operation, not from the previous
        /// checkpoint. It is recorded at once as its own metric named
        /// &lt;operation&gt;_&lt;checkpoint&gt;, e.g. "Load_Parse" at 250 ms.
        /// </summary>
        public void RecordCheckpoint(string checkpointName)
        {
            var elapsed = _stopwatch.ElapsedMilliseconds;
            _checkpoints.Add($"{checkpointName}@{elapsed}ms");
            _monitor.RecordMetric($"{OperationName}_{checkpointName}", elapsed, "ms", Category);
        }

        /// <summary>
        /// The duration is whole milliseconds from the stopwatch. If there are checkpoints or
        /// metadata, they go with the final metric; otherwise the call goes through the overload
        /// without metadata.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _stopwatch.Stop();
            var duration = _stopwatch.ElapsedMilliseconds;

            if (_checkpoints.Any() || _metadata.Any())
            {
                // This object only serves to assemble the merged metadata. RecordMetric builds its
                // own metric and copies the dictionary again.
                var metric = new PerformanceMetric
                {
                    Name = OperationName,
                    Category = Category,
                    Value = duration,
                    Unit = "ms",
                    Timestamp = DateTime.UtcNow,
                    Metadata = new Dictionary<string, object>(_metadata)
                };

                if (_checkpoints.Any())
                {
                    // Joins entries into one string, e.g. "Parse@250ms, Save@900ms".
                    metric.Metadata["Checkpoints"] = string.Join(", ", _checkpoints);
                }

                _monitor.RecordMetric(OperationName, duration, "ms", Category, metric.Metadata);
            }
            else
            {
                _monitor.RecordMetric(OperationName, duration, "ms", Category);
            }

            // Set only after recording. If RecordMetric throws, for example from an alert handler,
            // a later Dispose records the operation again.
            _disposed = true;
        }
    }
}
