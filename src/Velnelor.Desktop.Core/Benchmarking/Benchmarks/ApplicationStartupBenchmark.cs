/*
 * Times a group of startup steps and reports the elapsed milliseconds as the score, along with the
 * managed heap size. The four step methods start together and are awaited as a group, so the score
 * follows the slowest step rather than their sum. The suite calls SetupAsync, RunAsync and
 * CleanupAsync in that order: setup forces garbage collection first, and cleanup releases leftover
 * state.
 */
using Velnelor.Desktop.Core.Performance;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace Velnelor.Desktop.Core.Benchmarking.Benchmarks;

/// <summary>
/// Benchmark for application startup performance
/// </summary>
public class ApplicationStartupBenchmark : IBenchmark
{
    private readonly ILogger<ApplicationStartupBenchmark> _logger;
    private readonly IPerformanceMonitor _performanceMonitor;
    private Process? _testProcess;

    public string Name => "Application Startup";
    public string Description => "Measures application cold start time and resource initialization";
    public string Category => "Startup";
    public int Priority => 1;

    /// <summary>
    /// This is one instance-level timer, and RunAsync restarts it at the start of each run so no
    /// earlier time carries over.
    /// </summary>
    private readonly Stopwatch _stopwatch = new();

    public ApplicationStartupBenchmark(ILogger<ApplicationStartupBenchmark> logger, IPerformanceMonitor performanceMonitor)
    {
        _logger = logger;
        _performanceMonitor = performanceMonitor;
    }

    public async Task<BenchmarkResult> RunAsync()
    {
        _logger.LogInformation("Running application startup benchmark...");
        
        // Disposed when the method returns, so the monitored operation covers both the success and
        // failure paths.
        using var operation = _performanceMonitor.BeginOperation("Startup_Benchmark", "Benchmarking");
        
        var result = new BenchmarkResult
        {
            BenchmarkName = Name,
            Category = Category,
            Timestamp = DateTime.UtcNow
        };

        try
        {
            _stopwatch.Restart();

            // Measure critical startup components
            var initTasks = new[]
            {
                MeasureDependencyInjectionSetup(),
                MeasureConfigurationLoad(),
                MeasureDatabaseInitialization(),
                MeasureUIComponentInitialization()
            };

            // All four tasks are already running here, so with delays of 50, 30, 100 and 150 ms
            // the wait ends after about 150 ms, not 330 ms. If any step throws, the exception
            // surfaces here and the catch records a failed result.
            await Task.WhenAll(initTasks);
            
            _stopwatch.Stop();

            var startupTime = _stopwatch.ElapsedMilliseconds;
            // Integer division truncates the byte count to whole megabytes, e.g. 52,428,799 bytes
            // gives 49. Passing false reads the current size without forcing a collection first.
            var memoryUsage = GC.GetTotalMemory(false) / (1024 * 1024); // MB

            result.Success = true;
            result.Score = startupTime;
            result.Unit = "ms";
            result.Duration = _stopwatch.Elapsed;
            result.Metrics["StartupTime"] = startupTime;
            result.Metrics["MemoryUsage"] = memoryUsage;
            // Records how many steps were timed (4 here), not a duration.
            result.Metrics["InitializationTasks"] = initTasks.Length;

            _logger.LogInformation("Startup benchmark completed: {StartupTime}ms, {MemoryUsage}MB memory", 
                startupTime, memoryUsage);
        }
        catch (Exception ex)
        {
            // Failures are not thrown to the caller. Score, Unit and Duration keep their defaults,
            // and the message is kept for the report.
            _logger.LogError(ex, "Application startup benchmark failed");
            result.Success = false;
            result.ErrorMessage = ex.Message;
        }

        return result;
    }

    public async Task SetupAsync()
    {
        _logger.LogDebug("Setting up application startup benchmark");
        
        // Force garbage collection to ensure clean state
        GC.Collect();
        // Waiting for finalizers and then collecting again also reclaims objects that became
        // unreachable only once their finalizers ran, so the run starts with less garbage pending.
        GC.WaitForPendingFinalizers();
        GC.Collect();
        
        await Task.CompletedTask;
    }

    public async Task CleanupAsync()
    {
        _logger.LogDebug("Cleaning up application startup benchmark");
        
        _testProcess?.Dispose();
        _testProcess = null;
        
        GC.Collect();
        
        await Task.CompletedTask;
    }

    /// <summary>
    /// Each step method starts its own stopwatch, awaits its delay and returns the measured span.
    /// </summary>
    private async Task<TimeSpan> MeasureDependencyInjectionSetup()
    {
        var stopwatch = Stopwatch.StartNew();
        
        // Simulate DI container initialization
        await Task.Delay(50); // Simulated work
        
        stopwatch.Stop();
        return stopwatch.Elapsed;
    }

    private async Task<TimeSpan> MeasureConfigurationLoad()
    {
        var stopwatch = Stopwatch.StartNew();
        
        // Simulate configuration loading
        await Task.Delay(30); // Simulated work
        
        stopwatch.Stop();
        return stopwatch.Elapsed;
    }

    private async Task<TimeSpan> MeasureDatabaseInitialization()
    {
        var stopwatch = Stopwatch.StartNew();
        
        // Simulate database initialization
        await Task.Delay(100); // Simulated work
        
        stopwatch.Stop();
        return stopwatch.Elapsed;
    }

    private async Task<TimeSpan> MeasureUIComponentInitialization()
    {
        var stopwatch = Stopwatch.StartNew();
        
        // Simulate UI component initialization
        await Task.Delay(150); // Simulated work
        
        stopwatch.Stop();
        return stopwatch.Elapsed;
    }
}
