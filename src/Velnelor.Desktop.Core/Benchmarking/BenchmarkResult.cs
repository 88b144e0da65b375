/*
 * Plain data holders for benchmark runs: per-benchmark results roll up into a run with a summary
 * and system details, benchmark descriptions list what can be run, and comparison records pair
 * baseline and current scores. The run record is also what gets written to and read back from
 * JSON, so renaming a property changes the stored format.
 */
namespace Velnelor.Desktop.Core.Benchmarking;

/// <summary>
/// Overall benchmark results summary
/// </summary>
public class BenchmarkResults
{
    public DateTime RunTimestamp { get; set; }
    public TimeSpan TotalRunTime { get; set; }
    public List<BenchmarkResult> Results { get; set; } = new();
    /// <summary>
    /// Starts unset and is filled in only after all results are collected, so reading it before
    /// then gives null.
    /// </summary>
    public BenchmarkSummary Summary { get; set; } = null!;
    public Dictionary<string, object> SystemInfo { get; set; } = new();
}

/// <summary>
/// Individual benchmark result
/// </summary>
public class BenchmarkResult
{
    public string BenchmarkName { get; set; } = null!;
    public string Category { get; set; } = null!;
    public bool Success { get; set; }
    /// <summary>
    /// Its meaning depends on Unit: when compared, a lower value is better for time-like units and
    /// a higher value is better otherwise.
    /// </summary>
    public double Score { get; set; }
    public string Unit { get; set; } = null!;
    public TimeSpan Duration { get; set; }
    public string? ErrorMessage { get; set; }
    public DateTime Timestamp { get; set; }
    public Dictionary<string, double> Metrics { get; set; } = new();
}

/// <summary>
/// Information about available benchmarks
/// </summary>
public class BenchmarkInfo
{
    public string Name { get; set; } = null!;
    public string Description { get; set; } = null!;
    public string Category { get; set; } = null!;
    public int Priority { get; set; }
    public bool IsEnabled { get; set; }
}

/// <summary>
/// Benchmark summary statistics
/// </summary>
public class BenchmarkSummary
{
    public int TotalBenchmarks { get; set; }
    public int SuccessfulBenchmarks { get; set; }
    public int FailedBenchmarks { get; set; }
    public double OverallScore { get; set; }
    public Dictionary<string, double> CategoryScores { get; set; } = new();
}

/// <summary>
/// Performance comparison with baseline
/// </summary>
public class PerformanceComparison
{
    public DateTime BaselineTimestamp { get; set; }
    public DateTime CurrentTimestamp { get; set; }
    public List<BenchmarkComparison> Comparisons { get; set; } = new();
    /// <summary>
    /// Mean of the individual improvement percentages, where a positive value means faster or
    /// higher-scoring than the baseline.
    /// </summary>
    public double OverallImprovement { get; set; }
    public string Summary { get; set; } = null!;
}

/// <summary>
/// Comparison of individual benchmark
/// </summary>
public class BenchmarkComparison
{
    public string BenchmarkName { get; set; } = null!;
    public double BaselineScore { get; set; }
    public double CurrentScore { get; set; }
    public double ImprovementPercentage { get; set; }
    public string ImprovementType { get; set; } = null!; // "Better", "Worse", "Same"
}
