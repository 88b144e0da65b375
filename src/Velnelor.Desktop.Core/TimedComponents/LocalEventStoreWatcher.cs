/*
 * Turns pending local change events into upload commands on each call. While the command processor
 * is paused it does nothing, and the events stay pending for a later call. Otherwise it reads the
 * latest pending events for all documents, asks the filter which ones are unsuitable, marks those
 * complete and drops them from the list. For each remaining event it marks the document as
 * processing, sends an UploadVersionCommand with the file path, change type and time, and
 * publishes DocumentQueuedForUploadEvent.
 */
using System;
using System.Linq;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.TimedComponents
{
    public class LocalEventStoreWatcher : ILocalEventStoreWatcher
    {
        private readonly ICommandProcessor _commandProcessor;
        private readonly ILocalEventStore _localEventStore;
        private readonly ILogger _log;
        private readonly ILocalEventFilter _localEventFilter;
        private readonly IMessageHub _messenger;

        public LocalEventStoreWatcher(ICommandProcessor commandProcessor, ILocalEventStore localEventStore, IVelnelorDesktopLogger logger, ILocalEventFilter localEventFilter, IMessageHub messenger)
        {
            _commandProcessor = commandProcessor;
            _localEventStore = localEventStore;
            _localEventFilter = localEventFilter;
            _messenger = messenger;
            _log = logger.GetLog<LocalEventStoreWatcher>();
        }

        public void CheckForLocalEvents()
        {
            _log.Trace("Start collecting");

            // Returning before the store is read leaves every event pending, so a later call once
            // unpaused picks them up.
            if (_commandProcessor.IsPaused)
                return;

            // get N pending events (latest)
            var pendingEvents = _localEventStore.GetLatestPendingLocalEventsForAllDocuments().ToList();

            // skip if no events
            if(pendingEvents.Any()==false)
                return;

            _log.LogDebug("{0} events need processing", pendingEvents.Count);

            // look at local event store and mark any of these as Done that don't change the file

            // launch commands for these newest events
            // mark all pending events as processing when we create a command
            var unsuitableEvents = _localEventFilter.FindUnsuitableEvents(pendingEvents, _localEventStore);
            // Unsuitable events are closed in the store and removed from the in-memory list, so no
            // upload command is sent for them.
            foreach (var unsuitableEvent in unsuitableEvents)
            {
                _localEventStore.MarkAnEventAsComplete(unsuitableEvent);
                // Matching is by StoreRowId. SingleOrDefault expects at most one pending event per
                // id and returns null when the filter reports an event that is not in the list.
                var duplicate = pendingEvents.SingleOrDefault(evt => evt.StoreRowId == unsuitableEvent.StoreRowId);
                if (duplicate != null)
                    pendingEvents.Remove(duplicate);
            }

            if (pendingEvents.Any())
                _log.LogDebug("{0} events after excepting ", pendingEvents.Count);

            foreach (var localEvent in pendingEvents.ToList())
            {
                _log.LogDebug($"Detected new event for document {localEvent.SelfLink}");

                var localUri = localEvent.SelfLink;
                var command = new UploadVersionCommand(localUri, localEvent.FilePath, localEvent.ChangeType, localEvent.ChangeDateTime);

                // The store is updated by document link, not by row id, and this happens before
                // the command is sent.
                _localEventStore.MarkPendingEventAsProcessing(localUri);
                _commandProcessor.Send(command);

                _messenger.Publish(new DocumentQueuedForUploadEvent(this, localUri));
            }
            _log.Trace("Stop collecting");
        }
    }
}
