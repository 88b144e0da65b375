namespace Velnelor.Desktop.Core.Configuration
{
    /// <summary>
    /// Validation severity levels
    /// </summary>
    public enum ValidationSeverity
    {
        /// <summary>
        /// Declaration order sets the values, Info 0 through Critical 3, so reordering changes
        /// comparisons.
        /// </summary>
        Info,
        Warning,
        Error,
        Critical
    }
}
