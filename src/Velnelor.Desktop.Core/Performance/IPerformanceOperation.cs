namespace Velnelor.Desktop.Core.Performance
{
    /// <summary>
    /// Interface for performance operation monitoring
    /// </summary>
    public interface IPerformanceOperation : IDisposable
    {
        /// <summary>
        /// Gets the operation name
        /// </summary>
        string OperationName { get; }

        /// <summary>
        /// Gets the start time of the operation
        /// </summary>
        DateTime StartTime { get; }

        /// <summary>
        /// Adds metadata to the operation
        /// </summary>
        /// <param name="key">Metadata key</param>
        /// <param name="value">Metadata value</param>
        void AddMetadata(string key, object value);

        /// <summary>
        /// Records a checkpoint within the operation
        /// </summary>
        /// <param name="checkpointName">Checkpoint name</param>
        void RecordCheckpoint(string checkpointName);
    }
}
