using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.TimedComponents;

/// <summary>
///     Responsible for filtering local events which are not suitable for further procesing
/// </summary>
public class LocalEventFilter : ILocalEventFilter
{
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<LocalEventFilter>();
    /// <summary>
    /// Changes within 1000 ms after a download are treated as caused by that download. For example,
    /// a download at 10:00:00.000 ignores changes before 10:00:01.000.
    /// </summary>
    private const int MillisecondWindowToIgnoreAfterDownload = 1000;

    /// <summary>
    /// Finds Local Events which are unsuitable for further processing
    /// </summary>
    /// <param name="eventsToCheck">the list of events to check</param>
    /// <returns>a list of events which are unsuitable for further processing</returns>
    public List<LocalEvent> FindUnsuitableEvents(IEnumerable<LocalEvent> eventsToCheck, ILocalEventStore localEventStore)
    {
        var unsuitableEvents = new List<LocalEvent>();
        // Events are grouped by path, so the download store is queried once per file.
        var groupedEvents = eventsToCheck.GroupBy(c => c.FilePath).ToList();
        foreach (var g in groupedEvents)
        {
            var downloadEventForPath = localEventStore.GetDownloadEventForFilePath(g.Key);
            if (downloadEventForPath is not null)
            {
                var latestChangeTimeToIgnore = downloadEventForPath.ChangeDateTime.AddMilliseconds(MillisecondWindowToIgnoreAfterDownload);
                // Pause events are never dropped. Any other change earlier than the cut-off is
                // dropped, including one made before the download.
                var eventsAfterDownload = g.Where(le => le.ChangeType != FileSystemEventType.Pause && le.ChangeDateTime < latestChangeTimeToIgnore);
                //add download and events after it to the unsuitable list
                unsuitableEvents.AddRange(eventsAfterDownload.Union(new List<LocalEvent> { downloadEventForPath }));
            }
        }
        
        if (unsuitableEvents.Any())
        {
            // eventsToCheck is enumerated a second time here, so a lazy sequence runs its query
            // again.
            _log.LogDebug($"Ignoring {unsuitableEvents.Count} events out  of {eventsToCheck.Count<LocalEvent>()} because they are unsuitable.");
        }
        
        return unsuitableEvents;
    }
}
