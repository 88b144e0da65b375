/*
 * Registers a fixed set of benchmarks, runs them in priority order, and turns their results into
 * summaries, a stored baseline, baseline comparisons and a Markdown report. RunAllBenchmarksAsync
 * is the core path, and the baseline, comparison and report operations all build on it. It calls
 * each benchmark's setup, run and cleanup in turn and collects one result per benchmark.
 * SetPerformanceBaselineAsync saves a run as JSON under the user's application data folder.
 * CompareWithBaselineAsync reads that file back and matches it to a fresh run by benchmark name,
 * comparing scores as percentages whose sign depends on whether the unit is time-like.
 */
using Velnelor.Desktop.Core.Performance;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Text;
using System.Text.Json;

namespace Velnelor.Desktop.Core.Benchmarking;

/// <summary>
/// Comprehensive benchmark suite for Velnelor Desktop application
/// </summary>
public class VelnelorBenchmarkSuite : IBenchmarkSuite
{
    private readonly ILogger<VelnelorBenchmarkSuite> _logger;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IPerformanceMonitor _performanceMonitor;
    /// <summary>
    /// Filled once by the constructor and never changed afterwards, so the same instances are
    /// reused across every run.
    /// </summary>
    private readonly List<IBenchmark> _benchmarks = new();
    private readonly string _baselineFilePath;

    public VelnelorBenchmarkSuite(
        ILogger<VelnelorBenchmarkSuite> logger,
        ILoggerFactory loggerFactory,
        IPerformanceMonitor performanceMonitor)
    {
        _logger = logger;
        _loggerFactory = loggerFactory;
        _performanceMonitor = performanceMonitor;
        // Resolves to ApplicationData/Velnelor/performance_baseline.json for the current user. The
        // folder is created only when a baseline is saved.
        _baselineFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velnelor", "performance_baseline.json");
        
        InitializeBenchmarks();
    }

    /// <summary>
    /// Run all benchmarks
    /// </summary>
    public async Task<BenchmarkResults> RunAllBenchmarksAsync()
    {
        _logger.LogInformation("Starting comprehensive benchmark suite...");
        
        var results = new BenchmarkResults
        {
            RunTimestamp = DateTime.UtcNow,
            SystemInfo = GetSystemInfo()
        };

        var overallStopwatch = Stopwatch.StartNew();

        // Run benchmarks by category and priority
        var orderedBenchmarks = _benchmarks.OrderBy(b => b.Priority).ToList();

        foreach (var benchmark in orderedBenchmarks)
        {
            try
            {
                _logger.LogInformation("Running benchmark: {BenchmarkName}", benchmark.Name);
                
                // Setup, run and cleanup are awaited one after another, so benchmarks never
                // overlap. A result is added only after cleanup returns, and a throw from any of
                // the three falls to the catch.
                await benchmark.SetupAsync();
                var result = await benchmark.RunAsync();
                await benchmark.CleanupAsync();
                
                results.Results.Add(result);
                
                _logger.LogInformation("Benchmark {BenchmarkName} completed: {Score} {Unit} in {Duration}ms",
                    benchmark.Name, result.Score, result.Unit, result.Duration.TotalMilliseconds);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Benchmark {BenchmarkName} failed", benchmark.Name);
                
                // Keeps the run going and still reports the benchmark, with Score 0, no Unit and a
                // zero Duration.
                results.Results.Add(new BenchmarkResult
                {
                    BenchmarkName = benchmark.Name,
                    Category = benchmark.Category,
                    Success = false,
                    ErrorMessage = ex.Message,
                    Timestamp = DateTime.UtcNow
                });
            }
        }

        overallStopwatch.Stop();
        results.TotalRunTime = overallStopwatch.Elapsed;
        
        // Calculate summary statistics
        results.Summary = CalculateSummary(results.Results);
        
        _logger.LogInformation("Benchmark suite completed: {SuccessfulBenchmarks}/{TotalBenchmarks} successful in {TotalTime}ms",
            results.Summary.SuccessfulBenchmarks, results.Summary.TotalBenchmarks, overallStopwatch.ElapsedMilliseconds);

        return results;
    }

    /// <summary>
    /// Run specific benchmark by name
    /// </summary>
    public async Task<BenchmarkResult> RunBenchmarkAsync(string benchmarkName)
    {
        // Name matching ignores case and takes the first registered match. An unknown name throws
        // ArgumentException before anything runs.
        var benchmark = _benchmarks.FirstOrDefault(b => b.Name.Equals(benchmarkName, StringComparison.OrdinalIgnoreCase));
        if (benchmark == null)
        {
            throw new ArgumentException($"Benchmark '{benchmarkName}' not found");
        }

        _logger.LogInformation("Running single benchmark: {BenchmarkName}", benchmarkName);
        
        // Unlike the full run, nothing here catches exceptions, so a failing setup, run or cleanup
        // propagates to the caller.
        await benchmark.SetupAsync();
        var result = await benchmark.RunAsync();
        await benchmark.CleanupAsync();
        
        return result;
    }

    /// <summary>
    /// Get available benchmarks
    /// </summary>
    public IEnumerable<BenchmarkInfo> GetAvailableBenchmarks()
    {
        // The projection is lazy, and IsEnabled is set to true for every entry.
        return _benchmarks.Select(b => new BenchmarkInfo
        {
            Name = b.Name,
            Description = b.Description,
            Category = b.Category,
            Priority = b.Priority,
            IsEnabled = true
        });
    }

    /// <summary>
    /// Compare performance with baseline
    /// </summary>
    public async Task<PerformanceComparison> CompareWithBaselineAsync()
    {
        // A baseline must have been saved first; without the file this throws instead of comparing
        // against nothing.
        if (!File.Exists(_baselineFilePath))
        {
            throw new InvalidOperationException("No performance baseline found. Run SetPerformanceBaselineAsync() first.");
        }

        var baselineJson = await File.ReadAllTextAsync(_baselineFilePath);
        var baseline = JsonSerializer.Deserialize<BenchmarkResults>(baselineJson);

        // Always performs a new full run, so calling this runs every benchmark again.
        var currentResults = await RunAllBenchmarksAsync();
        
        var comparison = new PerformanceComparison
        {
            BaselineTimestamp = baseline!.RunTimestamp,
            CurrentTimestamp = currentResults.RunTimestamp
        };

        // Only pairs where both the current and the baseline result succeeded are compared. Names
        // must match exactly, including case, and the first baseline entry with that name is used.
        foreach (var currentResult in currentResults.Results.Where(r => r.Success))
        {
            var baselineResult = baseline.Results.FirstOrDefault(r => r.BenchmarkName == currentResult.BenchmarkName && r.Success);
            
            if (baselineResult != null)
            {
                var improvementPercentage = CalculateImprovement(baselineResult.Score, currentResult.Score, currentResult.Unit);
                
                comparison.Comparisons.Add(new BenchmarkComparison
                {
                    BenchmarkName = currentResult.BenchmarkName,
                    BaselineScore = baselineResult.Score,
                    CurrentScore = currentResult.Score,
                    ImprovementPercentage = improvementPercentage,
                    ImprovementType = DetermineImprovementType(improvementPercentage)
                });
            }
        }

        // A plain mean of the percentages. With no matched pairs it is 0 rather than throwing on
        // an empty average.
        comparison.OverallImprovement = comparison.Comparisons.Any() 
            ? comparison.Comparisons.Average(c => c.ImprovementPercentage)
            : 0;

        comparison.Summary = GenerateComparisonSummary(comparison);

        _logger.LogInformation("Performance comparison completed: {OverallImprovement:F1}% overall improvement",
            comparison.OverallImprovement);

        return comparison;
    }

    /// <summary>
    /// Set current performance as baseline
    /// </summary>
    public async Task SetPerformanceBaselineAsync()
    {
        _logger.LogInformation("Setting new performance baseline...");
        
        var results = await RunAllBenchmarksAsync();
        
        // Ensure directory exists
        Directory.CreateDirectory(Path.GetDirectoryName(_baselineFilePath)!);
        
        // The whole run, including system info and summary, is written as indented JSON and
        // replaces any earlier baseline.
        var json = JsonSerializer.Serialize(results, new JsonSerializerOptions
        {
            WriteIndented = true
        });
        
        await File.WriteAllTextAsync(_baselineFilePath, json);
        
        _logger.LogInformation("Performance baseline saved to: {BaselineFilePath}", _baselineFilePath);
    }

    /// <summary>
    /// Generate comprehensive performance report
    /// </summary>
    public async Task<string> GeneratePerformanceReportAsync()
    {
        // The report is Markdown built from this fresh run.
        var results = await RunAllBenchmarksAsync();
        var report = new StringBuilder();
        
        report.AppendLine("# Velnelor Desktop Performance Report");
        report.AppendLine($"Generated: {results.RunTimestamp:yyyy-MM-dd HH:mm:ss} UTC");
        report.AppendLine($"Total Runtime: {results.TotalRunTime.TotalSeconds:F2} seconds");
        report.AppendLine();

        // System Information
        report.AppendLine("## System Information");
        foreach (var info in results.SystemInfo)
        {
            report.AppendLine($"- {info.Key}: {info.Value}");
        }
        report.AppendLine();

        // Summary
        report.AppendLine("## Summary");
        report.AppendLine($"- Total Benchmarks: {results.Summary.TotalBenchmarks}");
        report.AppendLine($"- Successful: {results.Summary.SuccessfulBenchmarks}");
        report.AppendLine($"- Failed: {results.Summary.FailedBenchmarks}");
        report.AppendLine($"- Overall Score: {results.Summary.OverallScore:F2}");
        report.AppendLine();

        // Results by Category
        report.AppendLine("## Results by Category");
        // Category sections come from CategoryScores, which holds only categories with at least
        // one success. Failures in a category with no successes therefore do not appear under any
        // heading.
        foreach (var category in results.Summary.CategoryScores)
        {
            report.AppendLine($"### {category.Key}");
            report.AppendLine($"Average Score: {category.Value:F2}");
            report.AppendLine();
            
            var categoryResults = results.Results.Where(r => r.Category == category.Key).ToList();
            foreach (var result in categoryResults)
            {
                if (result.Success)
                {
                    report.AppendLine($"- **{result.BenchmarkName}**: {result.Score:F2} {result.Unit} ({result.Duration.TotalMilliseconds:F0}ms)");
                }
                else
                {
                    report.AppendLine($"- **{result.BenchmarkName}**: FAILED - {result.ErrorMessage}");
                }
            }
            report.AppendLine();
        }

        // Baseline Comparison (if available)
        if (File.Exists(_baselineFilePath))
        {
            try
            {
                // This performs a second full run of its own, so the comparison's current scores
                // come from a different run than the sections above. Any error is written into the
                // report instead of propagating.
                var comparison = await CompareWithBaselineAsync();
                report.AppendLine("## Comparison with Baseline");
                report.AppendLine($"Baseline Date: {comparison.BaselineTimestamp:yyyy-MM-dd HH:mm:ss} UTC");
                report.AppendLine($"Overall Improvement: {comparison.OverallImprovement:F1}%");
                report.AppendLine();

                // Largest changes come first, regardless of direction.
                foreach (var comp in comparison.Comparisons.OrderByDescending(c => Math.Abs(c.ImprovementPercentage)))
                {
                    var icon = comp.ImprovementType == "Better" ? "✅" : comp.ImprovementType == "Worse" ? "❌" : "➖";
                    report.AppendLine($"- {icon} **{comp.BenchmarkName}**: {comp.ImprovementPercentage:F1}% ({comp.BaselineScore:F2} → {comp.CurrentScore:F2})");
                }
            }
            catch (Exception ex)
            {
                report.AppendLine("## Baseline Comparison Failed");
                report.AppendLine($"Error: {ex.Message}");
            }
        }

        return report.ToString();
    }

    private void InitializeBenchmarks()
    {
        // Registration order matters only as the tie-break among equal priorities in a full run
        // and as the first-match order for name lookup.
        _benchmarks.Add(new Benchmarks.ApplicationStartupBenchmark(_loggerFactory.CreateLogger<Benchmarks.ApplicationStartupBenchmark>(), _performanceMonitor));
        _benchmarks.Add(new Benchmarks.MemoryManagementBenchmark(_loggerFactory.CreateLogger<Benchmarks.MemoryManagementBenchmark>(), _performanceMonitor));
        _benchmarks.Add(new Benchmarks.FileIOBenchmark(_loggerFactory.CreateLogger<Benchmarks.FileIOBenchmark>(), _performanceMonitor));
        _benchmarks.Add(new Benchmarks.WebViewPerformanceBenchmark(_loggerFactory.CreateLogger<Benchmarks.WebViewPerformanceBenchmark>(), _performanceMonitor));
        _benchmarks.Add(new Benchmarks.DataProcessingBenchmark(_loggerFactory.CreateLogger<Benchmarks.DataProcessingBenchmark>(), _performanceMonitor));
        
        _logger.LogInformation("Initialized {BenchmarkCount} benchmarks", _benchmarks.Count);
    }

    private BenchmarkSummary CalculateSummary(List<BenchmarkResult> results)
    {
        var summary = new BenchmarkSummary
        {
            TotalBenchmarks = results.Count,
            SuccessfulBenchmarks = results.Count(r => r.Success),
            FailedBenchmarks = results.Count(r => !r.Success)
        };

        var successfulResults = results.Where(r => r.Success).ToList();
        
        // With no successes, OverallScore stays 0 and CategoryScores stays empty.
        if (successfulResults.Any())
        {
            // Averages the raw scores of all successful benchmarks regardless of unit.
            summary.OverallScore = successfulResults.Average(r => r.Score);
            
            // Calculate category averages
            var categoryGroups = successfulResults.GroupBy(r => r.Category);
            foreach (var group in categoryGroups)
            {
                summary.CategoryScores[group.Key] = group.Average(r => r.Score);
            }
        }

        return summary;
    }

    /// <summary>
    /// Values are captured at the start of each run, and WorkingSet is truncated to whole
    /// megabytes.
    /// </summary>
    private Dictionary<string, object> GetSystemInfo()
    {
        return new Dictionary<string, object>
        {
            ["OS"] = Environment.OSVersion.ToString(),
            ["ProcessorCount"] = Environment.ProcessorCount,
            ["MachineName"] = Environment.MachineName,
            ["WorkingSet"] = $"{Environment.WorkingSet / (1024 * 1024)}MB",
            ["CLRVersion"] = Environment.Version.ToString(),
            ["Is64BitProcess"] = Environment.Is64BitProcess,
            ["Is64BitOperatingSystem"] = Environment.Is64BitOperatingSystem
        };
    }

    /// <summary>
    /// Returns a signed percentage where positive always means better. For units without ms, sec or
    /// time, a rise counts as better, e.g. baseline 80 and current 100 gives 25.
    /// </summary>
    private double CalculateImprovement(double baseline, double current, string unit)
    {
        // A zero baseline would divide by zero, so it reports no change.
        if (baseline == 0) return 0;
        
        // For times/latency, lower is better
        if (unit.Contains("ms") || unit.Contains("sec") || unit.Contains("time"))
        {
            // Case-sensitive substring checks on the unit pick the direction. Time-like units
            // count a drop as an improvement, e.g. baseline 200 ms and current 150 ms gives (200 -
            // 150) / 200 * 100 = 25.
            return ((baseline - current) / baseline) * 100;
        }
        
        // For scores/throughput, higher is better
        return ((current - baseline) / baseline) * 100;
    }

    private string DetermineImprovementType(double improvementPercentage)
    {
        // Changes under 5% either way count as Same, so 4.9 is Same, 5 is Better and -7 is Worse.
        if (Math.Abs(improvementPercentage) < 5) return "Same";
        return improvementPercentage > 0 ? "Better" : "Worse";
    }

    private string GenerateComparisonSummary(PerformanceComparison comparison)
    {
        var better = comparison.Comparisons.Count(c => c.ImprovementType == "Better");
        var worse = comparison.Comparisons.Count(c => c.ImprovementType == "Worse");
        var same = comparison.Comparisons.Count(c => c.ImprovementType == "Same");
        
        // Counts are by label, so the three numbers add up to the number of compared pairs.
        return $"{better} improvements, {worse} regressions, {same} unchanged";
    }
}
