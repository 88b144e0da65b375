namespace Velnelor.Desktop.Core.Memory
{
    /// <summary>
    /// Memory pressure levels
    /// </summary>
    public enum MemoryPressureLevel
    {
        /// <summary>
        /// Ordered from Normal 0 to Critical 3; reordering changes numeric comparisons between
        /// levels.
        /// </summary>
        Normal,
        Medium,
        High,
        Critical
    }
}
