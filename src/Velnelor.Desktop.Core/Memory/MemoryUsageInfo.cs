using System;

namespace Velnelor.Desktop.Core.Memory;

/// <summary>
/// Information about current memory usage
/// </summary>
public class MemoryUsageInfo
{
    /// <summary>
    /// Total managed memory in bytes
    /// </summary>
    public long TotalManagedMemory { get; set; }

    /// <summary>
    /// Working set memory in bytes (total physical memory used)
    /// </summary>
    public long WorkingSetMemory { get; set; }

    /// <summary>
    /// Private memory usage in bytes
    /// </summary>
    public long PrivateMemory { get; set; }

    /// <summary>
    /// Virtual memory usage in bytes
    /// </summary>
    public long VirtualMemory { get; set; }

    /// <summary>
    /// Number of GC Gen 0 collections
    /// </summary>
    public int Gen0Collections { get; set; }

    /// <summary>
    /// Number of GC Gen 1 collections
    /// </summary>
    public int Gen1Collections { get; set; }

    /// <summary>
    /// Number of GC Gen 2 collections
    /// </summary>
    public int Gen2Collections { get; set; }

    /// <summary>
    /// Current memory pressure level
    /// </summary>
    public MemoryPressureLevel PressureLevel { get; set; }

    /// <summary>
    /// Timestamp when this information was captured
    /// </summary>
    public DateTime Timestamp { get; set; }
}
