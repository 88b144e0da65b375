using System;

namespace Velnelor.Desktop.Core.Memory;

/// <summary>
/// Result of a memory optimization operation
/// </summary>
public class MemoryOptimizationResult
{
    /// <summary>
    /// How much memory was freed in bytes
    /// </summary>
    public long MemoryFreedBytes { get; set; }

    /// <summary>
    /// Number of components that were optimized
    /// </summary>
    public int ComponentsOptimized { get; set; }

    /// <summary>
    /// How long the optimization took
    /// </summary>
    public TimeSpan OptimizationTime { get; set; }

    /// <summary>
    /// Which actions were performed during optimization
    /// </summary>
    public string[] OptimizationActions { get; set; }

    /// <summary>
    /// Whether the optimization was successful
    /// </summary>
    public bool WasSuccessful { get; set; }

    /// <summary>
    /// Error message if the optimization failed
    /// </summary>
    public string? ErrorMessage { get; set; }
}
