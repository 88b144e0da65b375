/*
 * Runs a set of named health checks, records each outcome and combines the outcomes into one
 * overall status that callers can read or be told about through events. Checks are held in a
 * registry keyed by name, and a full run executes all of them concurrently, each under its own
 * timeout. A full run updates the per-check failure streaks, the bounded history queue and the
 * overall status, and raises events when a streak reaches its threshold or the overall status
 * changes. A timer can repeat full runs at a fixed interval, and a diagnostics method turns a
 * fresh run, the registrations, recent history and process figures into Markdown text.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Health;

/// <summary>
/// Comprehensive health monitoring system for Velnelor Desktop
/// </summary>
public class HealthMonitor : IHealthMonitor, IDisposable
{
    private readonly ILogger<HealthMonitor> _logger;
    /// <summary>
    /// Registry keyed by check name; registering an existing name replaces its entry.
    /// </summary>
    private readonly ConcurrentDictionary<string, HealthCheckRegistration> _healthChecks = new();
    /// <summary>
    /// History of per-check results from full runs, oldest at the head, trimmed to
    /// MaxHistoryEntries in AddToHistory.
    /// </summary>
    private readonly ConcurrentQueue<HealthHistoryEntry> _healthHistory = new();
    /// <summary>
    /// Drives periodic full runs; it stays idle until StartMonitoring gives it a schedule.
    /// </summary>
    private readonly System.Threading.Timer _monitoringTimer;
    /// <summary>
    /// One permit, so at most one full CheckHealthAsync run proceeds at a time and overlapping
    /// calls or timer ticks wait their turn.
    /// </summary>
    private readonly SemaphoreSlim _checkSemaphore = new(1, 1);
    /// <summary>
    /// Current run of consecutive Unhealthy results per check; a missing key means no current
    /// streak.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _consecutiveFailures = new();
    
    /// <summary>
    /// Starts Healthy and is written only by a full run, while that run holds the semaphore.
    /// </summary>
    private volatile HealthStatus _overallHealth = HealthStatus.Healthy;
    private volatile bool _isDisposed;
    private volatile bool _isMonitoring;

    private const int MaxHistoryEntries = 10000;

    public HealthMonitor(ILogger<HealthMonitor> logger)
    {
        _logger = logger;
        // Due time and period are both Infinite, so the callback cannot fire before
        // StartMonitoring is called.
        _monitoringTimer = new System.Threading.Timer(MonitoringTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
        
        _logger.LogInformation("Health monitor initialized");
    }

    #region IHealthMonitor Implementation

    public HealthStatus OverallHealth => _overallHealth;

    public event EventHandler<HealthStatusChangedEventArgs>? HealthStatusChanged;

    public event EventHandler<HealthCheckFailedEventArgs>? HealthCheckFailed;

    /// <summary>
    /// Validates its arguments, then stores a registration with default options when none are
    /// given.
    /// </summary>
    public void RegisterHealthCheck(string name, IHealthCheck healthCheck, HealthCheckOptions? options = null)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("Health check name cannot be null or empty", nameof(name));
        
        if (healthCheck == null)
            throw new ArgumentNullException(nameof(healthCheck));

        var registration = new HealthCheckRegistration
        {
            Name = name,
            HealthCheck = healthCheck,
            Options = options ?? new HealthCheckOptions(),
            RegisteredAt = DateTime.UtcNow
        };

        _healthChecks.AddOrUpdate(name, registration, (_, _) => registration);
        // A replaced or newly added check starts with no failure streak, so an old count cannot
        // carry over to it.
        _consecutiveFailures.TryRemove(name, out _);

        _logger.LogInformation("Health check registered: {HealthCheckName}", name);
    }

    public void UnregisterHealthCheck(string name)
    {
        // The streak is cleared and the removal logged only when the name was actually registered;
        // unknown names are ignored.
        if (_healthChecks.TryRemove(name, out _))
        {
            _consecutiveFailures.TryRemove(name, out _);
            _logger.LogInformation("Health check unregistered: {HealthCheckName}", name);
        }
    }

    /// <summary>
    /// Full run: executes every registered check, updates streaks, history and overall status, and
    /// fires events, all while holding the semaphore.
    /// </summary>
    public async Task<HealthReport> CheckHealthAsync(CancellationToken cancellationToken = default)
    {
        if (_isDisposed)
            throw new ObjectDisposedException(nameof(HealthMonitor));

        // The wait comes before the try, so if it is cancelled the finally does not release a
        // permit that was never taken.
        await _checkSemaphore.WaitAsync(cancellationToken);
        try
        {
            var stopwatch = Stopwatch.StartNew();
            var report = new HealthReport();

            // With no checks registered, the report is Healthy and the method returns early, so
            // _overallHealth, history and events are left untouched.
            if (!_healthChecks.Any())
            {
                report.Status = HealthStatus.Healthy;
                return report;
            }

            // Execute all health checks in parallel
            var tasks = _healthChecks.Values.Select(async registration =>
            {
                var result = await ExecuteHealthCheckAsync(registration, cancellationToken);
                return new { registration.Name, Result = result, Registration = registration };
            }).ToArray();

            // ExecuteHealthCheckAsync turns thrown exceptions and timeouts into Unhealthy results,
            // so this normally yields one result per registration.
            var results = await Task.WhenAll(tasks);

            // Process results
            foreach (var checkResult in results)
            {
                report.Entries[checkResult.Name] = checkResult.Result;

                // Track consecutive failures
                if (checkResult.Result.Status == HealthStatus.Unhealthy)
                {
                    // The event fires on every run in which the streak is at or above the
                    // threshold, not just once. With a threshold of 3, it fires on the third,
                    // fourth and each later consecutive failure.
                    var failureCount = _consecutiveFailures.AddOrUpdate(checkResult.Name, 1, (_, count) => count + 1);
                    
                    // Fire health check failed event if threshold reached
                    if (failureCount >= checkResult.Registration.Options.FailureThreshold)
                    {
                        HealthCheckFailed?.Invoke(this, new HealthCheckFailedEventArgs
                        {
                            HealthCheckName = checkResult.Name,
                            Result = checkResult.Result,
                            ConsecutiveFailures = failureCount,
                            Timestamp = DateTime.UtcNow
                        });
                    }
                }
                else
                {
                    // Any result other than Unhealthy, including Degraded, ends the streak.
                    _consecutiveFailures.TryRemove(checkResult.Name, out _);
                }

                // Add to history
                AddToHistory(checkResult.Name, checkResult.Result);
            }

            stopwatch.Stop();
            report.TotalDuration = stopwatch.Elapsed;

            // Calculate overall health
            var previousHealth = _overallHealth;
            // Status is derived only from this run's results, which CalculateOverallHealth weighs
            // by each check's IsCritical flag.
            report.Status = CalculateOverallHealth(results.Select(r => new { r.Registration, r.Result }));
            _overallHealth = report.Status;

            // Fire status change event if needed
            if (previousHealth != _overallHealth)
            {
                // Handlers run synchronously on this thread while the semaphore is still held, so
                // a handler that starts another full run would wait forever.
                HealthStatusChanged?.Invoke(this, new HealthStatusChangedEventArgs
                {
                    PreviousStatus = previousHealth,
                    CurrentStatus = _overallHealth,
                    HealthReport = report,
                    Timestamp = DateTime.UtcNow
                });

                _logger.LogWarning("Overall health status changed: {PreviousStatus} -> {CurrentStatus}", 
                    previousHealth, _overallHealth);
            }

            return report;
        }
        finally
        {
            _checkSemaphore.Release();
        }
    }

    /// <summary>
    /// Runs one named check without taking the semaphore, and does not touch streaks, history,
    /// overall status or events.
    /// </summary>
    public async Task<HealthCheckResult> CheckHealthAsync(string name, CancellationToken cancellationToken = default)
    {
        if (_isDisposed)
            throw new ObjectDisposedException(nameof(HealthMonitor));

        if (!_healthChecks.TryGetValue(name, out var registration))
            throw new ArgumentException($"Health check '{name}' is not registered", nameof(name));

        return await ExecuteHealthCheckAsync(registration, cancellationToken);
    }

    public HealthReport GetCurrentHealth()
    {
        // Carries only the cached overall status; no check runs and Entries is not filled.
        return new HealthReport
        {
            Status = _overallHealth
        };
    }

    public IEnumerable<HealthHistoryEntry> GetHealthHistory(TimeSpan timeRange)
    {
        // Entries with a Timestamp at or after now minus timeRange are kept. The query is lazy, so
        // the queue is read when the caller enumerates it.
        var cutoff = DateTime.UtcNow - timeRange;
        return _healthHistory
            .Where(entry => entry.Timestamp >= cutoff)
            .OrderByDescending(e => e.Timestamp);
    }

    public void StartMonitoring(TimeSpan interval)
    {
        if (_isDisposed)
            throw new ObjectDisposedException(nameof(HealthMonitor));

        if (interval <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(interval), "Monitoring interval must be positive");

        _isMonitoring = true;
        // A zero due time makes the first run start at once, and later runs follow every interval.
        // Calling this again resets the schedule.
        _monitoringTimer.Change(TimeSpan.Zero, interval);
        
        _logger.LogInformation("Health monitoring started with interval: {Interval}", interval);
    }

    public void StopMonitoring()
    {
        _isMonitoring = false;
        // Pending ticks are cancelled, and _isMonitoring makes any tick already on its way return
        // without running.
        _monitoringTimer.Change(Timeout.Infinite, Timeout.Infinite);
        _logger.LogInformation("Health monitoring stopped");
    }

    public async Task<string> GenerateDiagnosticsReportAsync()
    {
        var report = new System.Text.StringBuilder();
        var timestamp = DateTime.UtcNow;

        report.AppendLine("# Velnelor Desktop Health Diagnostics Report");
        report.AppendLine($"Generated: {timestamp:yyyy-MM-dd HH:mm:ss} UTC");
        // This status is read before the fresh run below, so it can differ from the status that
        // run produces.
        report.AppendLine($"Overall Health: {_overallHealth}");
        report.AppendLine();

        // Current health status
        report.AppendLine("## Current Health Status");
        // Performs a full run, with all its side effects on streaks, history, overall status and
        // events.
        var currentReport = await CheckHealthAsync();
        
        foreach (var entry in currentReport.Entries)
        {
            var status = GetStatusIcon(entry.Value.Status);
            report.AppendLine($"- {status} **{entry.Key}**: {entry.Value.Status}");
            
            if (!string.IsNullOrEmpty(entry.Value.Description))
            {
                report.AppendLine($"  - Description: {entry.Value.Description}");
            }
            
            report.AppendLine($"  - Duration: {entry.Value.Duration.TotalMilliseconds:F2}ms");
            
            if (entry.Value.Data.Any())
            {
                report.AppendLine("  - Data:");
                foreach (var data in entry.Value.Data)
                {
                    report.AppendLine($"    - {data.Key}: {data.Value}");
                }
            }
            
            if (entry.Value.Exception != null)
            {
                report.AppendLine($"  - Error: {entry.Value.Exception.Message}");
            }
            
            report.AppendLine();
        }

        // Health check registrations
        report.AppendLine("## Registered Health Checks");
        foreach (var registration in _healthChecks.Values)
        {
            report.AppendLine($"### {registration.Name}");
            report.AppendLine($"- Registered: {registration.RegisteredAt:yyyy-MM-dd HH:mm:ss} UTC");
            report.AppendLine($"- Timeout: {registration.Options.Timeout}");
            report.AppendLine($"- Failure Threshold: {registration.Options.FailureThreshold}");
            report.AppendLine($"- Critical: {registration.Options.IsCritical}");
            
            if (registration.Options.Tags.Any())
            {
                report.AppendLine($"- Tags: {string.Join(", ", registration.Options.Tags)}");
            }
            
            // Checks with no current failure streak have no line here.
            if (_consecutiveFailures.TryGetValue(registration.Name, out var failures))
            {
                report.AppendLine($"- Consecutive Failures: {failures}");
            }
            
            report.AppendLine();
        }

        // Recent history
        report.AppendLine("## Health History (Last 24 Hours)");
        var historyEntries = GetHealthHistory(TimeSpan.FromDays(1)).ToList();
        
        if (historyEntries.Any())
        {
            // Groups keep the newest-first order from GetHealthHistory, so entries.First() below
            // is each check's most recent run.
            var groupedHistory = historyEntries.GroupBy(h => h.HealthCheckName);
            
            foreach (var group in groupedHistory)
            {
                var entries = group.ToList();
                var healthyCount = entries.Count(e => e.Status == HealthStatus.Healthy);
                var degradedCount = entries.Count(e => e.Status == HealthStatus.Degraded);
                var unhealthyCount = entries.Count(e => e.Status == HealthStatus.Unhealthy);
                
                report.AppendLine($"### {group.Key}");
                report.AppendLine($"- Total Checks: {entries.Count}");
                // Each group holds at least one entry, so the division is defined. For example, 3
                // healthy out of 4 gives 75.0%.
                report.AppendLine($"- Healthy: {healthyCount} ({healthyCount * 100.0 / entries.Count:F1}%)");
                report.AppendLine($"- Degraded: {degradedCount} ({degradedCount * 100.0 / entries.Count:F1}%)");
                report.AppendLine($"- Unhealthy: {unhealthyCount} ({unhealthyCount * 100.0 / entries.Count:F1}%)");
                
                if (entries.Any())
                {
                    report.AppendLine($"- Avg Duration: {entries.Average(e => e.Duration.TotalMilliseconds):F2}ms");
                    report.AppendLine($"- Last Check: {entries.First().Timestamp:yyyy-MM-dd HH:mm:ss} UTC");
                }
                
                report.AppendLine();
            }
        }
        else
        {
            report.AppendLine("No health history available.");
        }

        // System information
        report.AppendLine("## System Information");
        // Failures while reading process figures are written into the report rather than thrown,
        // so the rest of the text is still returned.
        try
        {
            using var currentProcess = Process.GetCurrentProcess();
            report.AppendLine($"- Process ID: {currentProcess.Id}");
            // Whole megabytes by integer division; for example, 157286400 bytes becomes 150 MB.
            report.AppendLine($"- Working Set: {currentProcess.WorkingSet64 / 1024 / 1024:N0} MB");
            report.AppendLine($"- Private Memory: {currentProcess.PrivateMemorySize64 / 1024 / 1024:N0} MB");
            report.AppendLine($"- Threads: {currentProcess.Threads.Count}");
            report.AppendLine($"- Start Time: {currentProcess.StartTime:yyyy-MM-dd HH:mm:ss}");
            report.AppendLine($"- Total Processor Time: {currentProcess.TotalProcessorTime}");
        }
        catch (Exception ex)
        {
            report.AppendLine($"- Error retrieving system information: {ex.Message}");
        }

        return report.ToString();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Runs one check under a linked token that cancels when the caller cancels or when the check's
    /// Timeout elapses, whichever comes first.
    /// </summary>
    private async Task<HealthCheckResult> ExecuteHealthCheckAsync(HealthCheckRegistration registration, CancellationToken cancellationToken)
    {
        var stopwatch = Stopwatch.StartNew();
        
        try
        {
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // Registration.Options.Timeout is the per-check limit; the linked source keeps the
            // caller's token able to cancel as well.
            timeoutCts.CancelAfter(registration.Options.Timeout);

            var context = new HealthCheckContext
            {
                Registration = registration
            };

            var result = await registration.HealthCheck.CheckHealthAsync(context, timeoutCts.Token);
            
            stopwatch.Stop();
            // On success, the monitor's measured duration and completion time overwrite whatever
            // the check set on its result.
            result.Duration = stopwatch.Elapsed;
            result.Timestamp = DateTime.UtcNow;
            
            return result;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            stopwatch.Stop();
            return HealthCheckResult.Unhealthy(
                "Health check was cancelled",
                new OperationCanceledException("Health check execution was cancelled"),
                new Dictionary<string, object> { ["Duration"] = stopwatch.Elapsed });
        }
        catch (OperationCanceledException)
        {
            stopwatch.Stop();
            return HealthCheckResult.Unhealthy(
                $"Health check timed out after {registration.Options.Timeout}",
                new TimeoutException($"Health check '{registration.Name}' timed out"),
                new Dictionary<string, object> 
                { 
                    ["Duration"] = stopwatch.Elapsed,
                    ["Timeout"] = registration.Options.Timeout
                });
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            _logger.LogError(ex, "Health check '{HealthCheckName}' threw an exception", registration.Name);
            
            return HealthCheckResult.Unhealthy(
                $"Health check failed with exception: {ex.Message}",
                ex,
                new Dictionary<string, object> { ["Duration"] = stopwatch.Elapsed });
        }
    }

    /// <summary>
    /// A critical Unhealthy check makes the whole status Unhealthy. So does a strict majority of
    /// Unhealthy non-critical checks. Otherwise any Degraded check gives Degraded, and if none
    /// applies the status is Healthy.
    /// </summary>
    private HealthStatus CalculateOverallHealth(IEnumerable<dynamic> results)
    {
        var criticalResults = results.Where(r => r.Registration.Options.IsCritical).ToList();
        var nonCriticalResults = results.Where(r => !r.Registration.Options.IsCritical).ToList();
        
        // If any critical health check is unhealthy, overall status is unhealthy
        if (criticalResults.Any(r => r.Result.Status == HealthStatus.Unhealthy))
        {
            return HealthStatus.Unhealthy;
        }

        var criticalDegraded = criticalResults.Any(r => r.Result.Status == HealthStatus.Degraded);

        // Check non-critical health checks
        var unhealthyCount = nonCriticalResults.Count(r => r.Result.Status == HealthStatus.Unhealthy);

        // If more than half of the non-critical checks are unhealthy, overall status is unhealthy
        if (nonCriticalResults.Any() && unhealthyCount > nonCriticalResults.Count / 2)
        {
            return HealthStatus.Unhealthy;
        }

        // If any health check is degraded, overall status is degraded
        if (criticalDegraded || results.Any(r => r.Result.Status == HealthStatus.Degraded))
        {
            return HealthStatus.Degraded;
        }

        return HealthStatus.Healthy;
    }

    private void AddToHistory(string healthCheckName, HealthCheckResult result)
    {
        var entry = new HealthHistoryEntry
        {
            Timestamp = result.Timestamp,
            Status = result.Status,
            HealthCheckName = healthCheckName,
            Description = result.Description,
            Duration = result.Duration,
            Data = result.Data
        };

        _healthHistory.Enqueue(entry);

        // Limit history size
        while (_healthHistory.Count > MaxHistoryEntries)
        {
            _healthHistory.TryDequeue(out _);
        }
    }

    /// <summary>
    /// The method is async void because the timer needs a void callback, which is why every
    /// exception is caught and logged here instead of escaping.
    /// </summary>
    private async void MonitoringTimerCallback(object? state)
    {
        if (_isDisposed || !_isMonitoring)
            return;

        try
        {
            await CheckHealthAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during health monitoring timer callback");
        }
    }

    private static string GetStatusIcon(HealthStatus status)
    {
        // Status values with no case of their own get a question-mark icon.
        return status switch
        {
            HealthStatus.Healthy => "✅",
            HealthStatus.Degraded => "⚠️",
            HealthStatus.Unhealthy => "❌",
            _ => "❓"
        };
    }

    #endregion

    #region IDisposable

    /// <summary>
    /// The flag makes repeated calls do nothing. Monitoring stops before the timer and semaphore
    /// are disposed, so the timer gets no new ticks once it is gone.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        _isDisposed = true;
        StopMonitoring();

        _monitoringTimer?.Dispose();
        _checkSemaphore?.Dispose();

        _logger.LogInformation("Health monitor disposed");
    }

    #endregion
}
