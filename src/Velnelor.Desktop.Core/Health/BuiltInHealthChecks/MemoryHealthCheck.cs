/*
 * Judges the current process's memory health by sampling its working set, private memory, managed
 * heap size and the memory the runtime reports as free. Each figure is converted to whole
 * megabytes, and the garbage collection counts per generation are recorded. The working set and
 * the available memory are mapped to one of five pressure levels, and a switch turns that level
 * into a health status and description. Thresholds come from the options object, which falls back
 * to defaults when none is passed, and any exception is logged and returned as Unhealthy.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Health.BuiltInHealthChecks;

/// <summary>
/// Health check for memory usage and pressure monitoring.
/// </summary>
/// <remarks>
/// Monitors application memory consumption to detect potential memory leaks
/// and ensure adequate memory availability for application operations.
/// </remarks>
public class MemoryHealthCheck : IHealthCheck
{
    private readonly ILogger<MemoryHealthCheck> _logger;
    private readonly MemoryHealthCheckOptions _options;

    /// <summary>
    /// Initializes a new instance of the MemoryHealthCheck class.
    /// </summary>
    /// <param name="logger">Logger instance for health check operations</param>
    /// <param name="options">Configuration options for the health check</param>
    public MemoryHealthCheck(ILogger<MemoryHealthCheck> logger, MemoryHealthCheckOptions options = null)
    {
        _logger = logger;
        _options = options ?? new MemoryHealthCheckOptions();
    }

    /// <summary>
    /// Executes the memory health check.
    /// </summary>
    /// <param name="context">Health check context</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Health check result</returns>
    public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        try
        {
            // The process figures are read once, at this moment, and the Process object is
            // disposed when the method ends.
            using var process = Process.GetCurrentProcess();

            var workingSetMemory = process.WorkingSet64;
            var privateMemory = process.PrivateMemorySize64;
            // Passing false reads the managed heap size without forcing a collection first, so the
            // check itself triggers no garbage collection.
            var managedMemory = GC.GetTotalMemory(false);
            var availableMemory = GetAvailablePhysicalMemory();

            // Convert to MB
            var workingSetMB = workingSetMemory / (1024 * 1024);
            // Integer division on long truncates: 3,670,016 bytes becomes 3 MB, and anything below
            // 1,048,576 bytes becomes 0.
            var privateMB = privateMemory / (1024 * 1024);
            var managedMB = managedMemory / (1024 * 1024);
            var availableMB = availableMemory / (1024 * 1024);

            // Collection counts are cumulative since the process started, not since the previous
            // check.
            var data = new Dictionary<string, object>
            {
                ["WorkingSetMB"] = workingSetMB,
                ["PrivateMemoryMB"] = privateMB,
                ["ManagedMemoryMB"] = managedMB,
                ["AvailableMemoryMB"] = availableMB,
                ["Gen0Collections"] = GC.CollectionCount(0),
                ["Gen1Collections"] = GC.CollectionCount(1),
                ["Gen2Collections"] = GC.CollectionCount(2)
            };

            // Determine memory pressure level
            var pressureLevel = CalculateMemoryPressureLevel(workingSetMB, availableMB);
            data["MemoryPressureLevel"] = pressureLevel.ToString();

            HealthStatus status;
            string description;

            // Low pressure still maps to Healthy and changes only the description; Medium gives
            // Degraded, and both High and Critical give Unhealthy.
            switch (pressureLevel)
            {
                case MemoryPressureLevel.None:
                    status = HealthStatus.Healthy;
                    description = $"Memory usage is normal. Working set: {workingSetMB:N0}MB, Available: {availableMB:N0}MB";
                    break;

                case MemoryPressureLevel.Low:
                    status = HealthStatus.Healthy;
                    description = $"Memory usage is slightly elevated. Working set: {workingSetMB:N0}MB, Available: {availableMB:N0}MB";
                    break;

                case MemoryPressureLevel.Medium:
                    status = HealthStatus.Degraded;
                    description = $"Memory pressure detected. Working set: {workingSetMB:N0}MB, Available: {availableMB:N0}MB";
                    break;

                case MemoryPressureLevel.High:
                    status = HealthStatus.Unhealthy;
                    description = $"High memory pressure. Working set: {workingSetMB:N0}MB, Available: {availableMB:N0}MB";
                    break;

                case MemoryPressureLevel.Critical:
                    status = HealthStatus.Unhealthy;
                    description = $"Critical memory pressure! Working set: {workingSetMB:N0}MB, Available: {availableMB:N0}MB";
                    break;

                default:
                    status = HealthStatus.Unhealthy;
                    description = "Unable to determine memory pressure level";
                    break;
            }

            _logger.LogDebug("Memory health check completed: {Status} - {Description}", status, description);

            return new HealthCheckResult
            {
                Status = status,
                Description = description,
                Data = data
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Memory health check failed");
            return HealthCheckResult.Unhealthy("Failed to check memory health", ex);
        }
    }

    /// <summary>
    /// Working-set thresholds are tested first, from Critical down to Low, and the first one
    /// strictly exceeded returns. Available memory is examined only when the working set is at or
    /// below the Low threshold. For example, with a Low threshold of 400 MB, a 500 MB working set
    /// returns Low even when almost no memory is free. Available memory can raise Medium, High or
    /// Critical but never Low, and a value exactly equal to a threshold does not trip.
    /// </summary>
    private MemoryPressureLevel CalculateMemoryPressureLevel(long workingSetMB, long availableMemoryMB)
    {
        // Check absolute working set thresholds first
        if (workingSetMB > _options.CriticalWorkingSetThresholdMB)
            return MemoryPressureLevel.Critical;

        if (workingSetMB > _options.HighWorkingSetThresholdMB)
            return MemoryPressureLevel.High;

        if (workingSetMB > _options.MediumWorkingSetThresholdMB)
            return MemoryPressureLevel.Medium;

        if (workingSetMB > _options.LowWorkingSetThresholdMB)
            return MemoryPressureLevel.Low;

        // Check available memory thresholds
        if (availableMemoryMB < _options.CriticalAvailableMemoryThresholdMB)
            return MemoryPressureLevel.Critical;

        if (availableMemoryMB < _options.HighAvailableMemoryThresholdMB)
            return MemoryPressureLevel.High;

        if (availableMemoryMB < _options.MediumAvailableMemoryThresholdMB)
            return MemoryPressureLevel.Medium;

        return MemoryPressureLevel.None;
    }

    private long GetAvailablePhysicalMemory()
    {
        // The result is in bytes, and the caller converts it to megabytes; the clamp at zero keeps
        // a load above the limit from producing a negative value.
        var gcInfo = GC.GetGCMemoryInfo();
        // TotalAvailableMemoryBytes is the memory limit the runtime sees; subtracting the memory load
        // recorded at the last collection gives the memory currently free.
        return Math.Max(gcInfo.TotalAvailableMemoryBytes - gcInfo.MemoryLoadBytes, 0);
    }

    /// <summary>
    /// Declared in ascending severity. CalculateMemoryPressureLevel returns these values, the
    /// switch in CheckHealthAsync maps each to a status, and the level name is stored in the data
    /// as text.
    /// </summary>
    private enum MemoryPressureLevel
    {
        None,
        Low,
        Medium,
        High,
        Critical
    }
}
