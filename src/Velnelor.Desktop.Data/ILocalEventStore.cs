/*
 * Declares the tracking of local change events through pending, processing and complete states. An
 * event is marked either by document self link or by the event itself. The interface can also move
 * processing events back to pending, answer pending-work questions for all events or one path, and
 * drop old or all data.
 */
using System;
using System.Collections.Generic;
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Data
{
    public interface ILocalEventStore
    {
        void Save(LocalEvent localEvent);
        void MarkPendingEventAsProcessing(Uri selfLink);
        void MarkInProcessEventAsComplete(Uri selfLink);
        
        void MarkInProcessEventAsPending(Uri selfLink);
        
        IEnumerable<LocalEvent> GetLatestPendingLocalEventsForAllDocuments();
        
        void FlushAllData();
        
        void MarkAnEventAsComplete(LocalEvent eventToMark);
        
        LocalEvent GetDownloadEventForFilePath(string filePath);
        
        void RestoreProcessingEventsToPending();

        void MarkAnEventAsProcessing(LocalEvent eventToMark);

        IEnumerable<LocalEvent> GetAllUploadsInProgress();

        bool HasUnprocessedLocalEvents();

        bool HasUnprocessedChangesForFilePath(string filePath);

        void FlushOlderThan(DateTime addDays);
    }
}
