/*
 * Read-only counters and a description covering processed, compensated and in-progress commands.
 */
namespace Velnelor.Desktop.Core.CommandProcessor.Channels;

public interface ISupportMessageChannelWait
{
    int ProcessedCount { get; }
    int CompensatedCommands { get; }
    string ProcessedListDescription { get; }
    int ProcessingCount { get; }
}
