/*
 * Sets up and starts the app's monitoring when the host starts. It starts performance monitoring
 * first, then memory monitoring, then health monitoring. The health monitoring step registers
 * memory and disk space checks, plus a database check when the database file exists. It also
 * routes health events to both the log and the performance monitor's event record. StartAsync runs
 * these steps one after another, so a failure stops the later steps and fails the host start.
 * StopAsync stops health and then performance monitoring, and logs errors without rethrowing them.
 */
using System.IO;
using System.Threading.Tasks;
using Velnelor.Desktop.Core.Browser;
using Velnelor.Desktop.Core.Health;
using Velnelor.Desktop.Core.Memory;
using Velnelor.Desktop.Core.Performance;
using Velnelor.Desktop.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Startup;

/// <summary>
/// Hosted service that manages platform optimization lifecycle
/// </summary>
public class MonitoringStartupService : IHostedService
{
    private readonly ILogger<MonitoringStartupService> _logger;
    /// <summary>
    /// These three monitors are held for the service's lifetime. StartAsync, StopAsync and the two
    /// health event handlers all share them.
    /// </summary>
    private readonly IHealthMonitor _healthMonitor;
    private readonly IPerformanceMonitor _performanceMonitor;
    private readonly IMemoryManager _memoryManager;

    public MonitoringStartupService(
        ILogger<MonitoringStartupService> logger,
        IHealthMonitor healthMonitor,
        IPerformanceMonitor performanceMonitor,
        IMemoryManager memoryManager)
    {
        _logger = logger;
        _healthMonitor = healthMonitor;
        _performanceMonitor = performanceMonitor;
        _memoryManager = memoryManager;
    }

    /// <summary>
    /// The order matters: performance monitoring is started before the health handlers are
    /// attached, and those handlers call into it.
    /// </summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Starting platform optimization services...");

        try
        {
            // Initialize performance monitoring
            await InitializePerformanceMonitoringAsync();

            // Initialize memory management
            await InitializeMemoryManagementAsync();

            // Initialize health monitoring
            await InitializeHealthMonitoringAsync();

            _logger.LogInformation("platform optimization services started successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to start platform optimization services");
            // Rethrowing keeps the original exception, so the host sees that startup failed.
            // Without it the app would keep running with only part of its monitoring set up.
            throw;
        }
    }

    /// <summary>
    /// Errors are logged and swallowed here so that shutdown goes on. The null checks let StopAsync
    /// run even if a monitor was never supplied.
    /// </summary>
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Stopping platform optimization services...");

        try
        {
            _healthMonitor?.StopMonitoring();
            if (_performanceMonitor != null)
            {
                await _performanceMonitor.StopMonitoringAsync();
            }

            _logger.LogInformation("platform optimization services stopped");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error stopping platform optimization services");
        }
    }

    private async Task InitializePerformanceMonitoringAsync()
    {
        _logger.LogDebug("Initializing performance monitoring...");

        // Set up performance alerting thresholds
        _performanceMonitor.SetAlertThreshold("CPU", 80.0); // 80% CPU
        // Thresholds are keyed by metric name. These two values are passed as given, and their
        // units are set by the performance monitor.
        _performanceMonitor.SetAlertThreshold("Memory", 1024);
        _performanceMonitor.SetAlertThreshold("DiskIO", 100);

        // Start performance monitoring
        await _performanceMonitor.StartMonitoringAsync();

        _logger.LogInformation("Performance monitoring initialized and started");
    }

    private async Task InitializeMemoryManagementAsync()
    {
        _logger.LogDebug("Initializing memory management...");

        // Start memory monitoring
        await _memoryManager.StartMemoryMonitoringAsync();

        _logger.LogInformation("Memory management initialized and started");

        await Task.CompletedTask;
    }

    private async Task InitializeHealthMonitoringAsync()
    {
        _logger.LogDebug("Initializing health monitoring...");

        // Register built-in health checks
        RegisterBuiltInHealthChecks();

        // Start health monitoring
        _healthMonitor.StartMonitoring(TimeSpan.FromMinutes(5));

        // Subscribe to health status updates
        _healthMonitor.HealthStatusChanged += OnHealthStatusChanged;
        _healthMonitor.HealthCheckFailed += OnHealthCheckFailed;

        _logger.LogInformation("Health monitoring initialized and started");

        await Task.CompletedTask;
    }

    /// <summary>
    /// For each check, the `as` cast works only if the injected logger object also implements that
    /// check's logger type. When it does not, a console logger from a newly created LoggerFactory
    /// is used instead.
    /// </summary>
    private void RegisterBuiltInHealthChecks()
    {
        // Memory health check
        var memoryHealthCheck = new Health.BuiltInHealthChecks.MemoryHealthCheck(
            _logger as ILogger<Health.BuiltInHealthChecks.MemoryHealthCheck> ??
            LoggerFactory.Create(b => b.AddConsole()).CreateLogger<Health.BuiltInHealthChecks.MemoryHealthCheck>(),
            new Health.BuiltInHealthChecks.MemoryHealthCheckOptions
            {
                LowWorkingSetThresholdMB = 500,
                MediumWorkingSetThresholdMB = 1000,
                HighWorkingSetThresholdMB = 1500,
                CriticalWorkingSetThresholdMB = 2000
            });

        // Memory check settings: each run times out after 10 seconds, runs at least 2 minutes
        // apart, has a failure threshold of 3 and is marked critical.
        _healthMonitor.RegisterHealthCheck(
            "Memory",
            memoryHealthCheck,
            new HealthCheckOptions
            {
                Timeout = TimeSpan.FromSeconds(10),
                MinInterval = TimeSpan.FromMinutes(2),
                FailureThreshold = 3,
                IsCritical = true,
                Tags = new[] { "memory", "performance", "critical" }
            });

        // Disk space health check
        var diskSpaceHealthCheck = new Health.BuiltInHealthChecks.DiskSpaceHealthCheck(
            _logger as ILogger<Health.BuiltInHealthChecks.DiskSpaceHealthCheck> ??
            LoggerFactory.Create(b => b.AddConsole()).CreateLogger<Health.BuiltInHealthChecks.DiskSpaceHealthCheck>(),
            new Health.BuiltInHealthChecks.DiskSpaceHealthCheckOptions
            {
                WarningFreeSpacePercentage = 15.0,
                CriticalFreeSpacePercentage = 5.0,
                MinimumFreeSpaceGB = 1.0
            });

        // Disk check settings: it gets a longer 30-second timeout, a 10-minute minimum interval
        // and a lower failure threshold of 2 than the memory check.
        _healthMonitor.RegisterHealthCheck(
            "DiskSpace",
            diskSpaceHealthCheck,
            new HealthCheckOptions
            {
                Timeout = TimeSpan.FromSeconds(30),
                MinInterval = TimeSpan.FromMinutes(10),
                FailureThreshold = 2,
                IsCritical = true,
                Tags = new[] { "disk", "storage", "critical" }
            });

        // Database health check (if database path exists)
        try
        {
            // The path is built as ApplicationData, then "Velnelor", then "velnelor.db".
            // Path.Combine adds the platform's separator between the parts.
            var dbPath = Path.Combine(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velnelor"),
                "velnelor.db");

            // The file is checked only once, at startup. If the database file appears later, it
            // gets no health check until the service starts again.
            if (File.Exists(dbPath))
            {
                var databaseHealthCheck = new Health.BuiltInHealthChecks.DatabaseHealthCheck(
                    _logger as ILogger<Health.BuiltInHealthChecks.DatabaseHealthCheck> ??
                    LoggerFactory.Create(b => b.AddConsole()).CreateLogger<Health.BuiltInHealthChecks.DatabaseHealthCheck>(),
                    new Health.BuiltInHealthChecks.DatabaseHealthCheckOptions
                    {
                        DatabasePath = dbPath,
                        MaxDatabaseSizeMB = 1024,
                        MaxAcceptableIssues = 1
                    });

                _healthMonitor.RegisterHealthCheck(
                    "Database",
                    databaseHealthCheck,
                    new HealthCheckOptions
                    {
                        Timeout = TimeSpan.FromSeconds(30),
                        MinInterval = TimeSpan.FromMinutes(5),
                        FailureThreshold = 3,
                        IsCritical = true,
                        Tags = new[] { "database", "storage", "critical" }
                    });
            }
        }
        catch (Exception ex)
        {
            // By this point the memory and disk checks are already registered. A failure here only
            // skips the database check and does not stop health monitoring.
            _logger.LogWarning(ex, "Could not register database health check");
        }

        _logger.LogInformation("Health monitoring initialized");
    }

    private void OnHealthStatusChanged(object? sender, HealthStatusChangedEventArgs e)
    {
        // Maps the new status to a log level, so degraded shows as a warning and unhealthy as an
        // error. Any other status value falls back to Information.
        var logLevel = e.CurrentStatus switch
        {
            HealthStatus.Healthy => LogLevel.Information,
            HealthStatus.Degraded => LogLevel.Warning,
            HealthStatus.Unhealthy => LogLevel.Error,
            _ => LogLevel.Information
        };

        // The structured placeholders keep the previous and current status as separate log fields,
        // not only as text in the message.
        _logger.Log(logLevel,
            "Application health status changed: {PreviousStatus} -> {CurrentStatus}",
            e.PreviousStatus, e.CurrentStatus);

        // Record performance event for health changes
        _performanceMonitor?.RecordEvent($"Health status changed to {e.CurrentStatus}", "Health");
    }

    private void OnHealthCheckFailed(object? sender, HealthCheckFailedEventArgs e)
    {
        // Logged at error level every time the event fires. The message carries the check's name,
        // its consecutive failure count and the result description from the event args.
        _logger.LogError(
            "Health check '{HealthCheckName}' failed {ConsecutiveFailures} consecutive times: {Description}",
            e.HealthCheckName,
            e.ConsecutiveFailures,
            e.Result.Description);

        // Record performance event for health check failures
        _performanceMonitor?.RecordEvent($"Health check '{e.HealthCheckName}' failed", "Health");
    }
}
