using System;

namespace Velnelor.Desktop.Core.Memory;

/// <summary>
/// Event arguments for memory pressure changes
/// </summary>
public class MemoryPressureEventArgs : EventArgs
{
    /// <summary>
    /// The previous memory pressure level
    /// </summary>
    public MemoryPressureLevel PreviousLevel { get; set; }

    /// <summary>
    /// The new current memory pressure level
    /// </summary>
    public MemoryPressureLevel CurrentLevel { get; set; }

    /// <summary>
    /// Current memory usage in bytes
    /// </summary>
    public long CurrentMemoryUsage { get; set; }

    /// <summary>
    /// Reason for the pressure level change
    /// </summary>
    public string? Reason { get; set; }
}
