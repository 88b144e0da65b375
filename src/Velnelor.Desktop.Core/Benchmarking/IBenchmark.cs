using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Benchmarking;

/// <summary>
/// Interface for benchmark implementations
/// </summary>
public interface IBenchmark
{
    /// <summary>
    /// Name of the benchmark
    /// </summary>
    string Name { get; }
    
    /// <summary>
    /// Description of what the benchmark measures
    /// </summary>
    string Description { get; }
    
    /// <summary>
    /// Category of the benchmark
    /// </summary>
    string Category { get; }
    
    /// <summary>
    /// Priority of the benchmark
    /// </summary>
    int Priority { get; }
    
    /// <summary>
    /// Execute the benchmark
    /// </summary>
    Task<BenchmarkResult> RunAsync();
    
    /// <summary>
    /// Setup before running the benchmark
    /// </summary>
    Task SetupAsync();
    
    /// <summary>
    /// Cleanup after running the benchmark
    /// </summary>
    Task CleanupAsync();
}
