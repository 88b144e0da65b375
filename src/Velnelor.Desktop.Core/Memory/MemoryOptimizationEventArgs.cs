using System;

namespace Velnelor.Desktop.Core.Memory;

/// <summary>
/// Event arguments for memory optimization completion
/// </summary>
public class MemoryOptimizationEventArgs : EventArgs
{
    /// <summary>
    /// Result of the optimization operation
    /// </summary>
    public MemoryOptimizationResult Result { get; set; }

    /// <summary>
    /// Whether this was an automatic optimization
    /// </summary>
    public bool WasAutomatic { get; set; }
}
