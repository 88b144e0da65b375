using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Benchmarking;

/// <summary>
/// Interface for benchmark suite that manages and runs multiple benchmarks
/// </summary>
public interface IBenchmarkSuite
{
    /// <summary>
    /// Run all registered benchmarks
    /// </summary>
    Task<BenchmarkResults> RunAllBenchmarksAsync();
    
    /// <summary>
    /// Run a specific benchmark by name
    /// </summary>
    Task<BenchmarkResult> RunBenchmarkAsync(string benchmarkName);
    
    /// <summary>
    /// Get all available benchmarks
    /// </summary>
    IEnumerable<BenchmarkInfo> GetAvailableBenchmarks();
    
    /// <summary>
    /// Get benchmark performance comparison between runs
    /// </summary>
    Task<PerformanceComparison> CompareWithBaselineAsync();
    
    /// <summary>
    /// Set current results as new baseline
    /// </summary>
    Task SetPerformanceBaselineAsync();
    
    /// <summary>
    /// Generate performance report
    /// </summary>
    Task<string> GeneratePerformanceReportAsync();
}
