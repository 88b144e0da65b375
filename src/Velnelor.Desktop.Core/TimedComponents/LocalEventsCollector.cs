/*
 * Drains the queue of raw file system events into the local event store. Each call pops events
 * until PopEvent returns null, turns each one into a local event through the factory and saves it.
 * While the command processor is paused it also publishes SaveDetectedWhilstNetworkUnavailable for
 * each event, carrying the path, extension, size and document link. The event is still saved in
 * that case.
 */
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.TimedComponents
{
    public class LocalEventsCollector : ILocalEventsCollector
    {
        private readonly IFileSystemEventStore _fileSystemEventStore;
        private readonly ILocalEventStore _localEventStore;
        private readonly ILocalEventFactory _localEventFactory;
        private readonly ICommandProcessor _commandProcessor;
        private readonly IMessageHub _messageHub;

        private readonly ILogger _log;

        public LocalEventsCollector(IFileSystemEventStore fileSystemEventStore, ILocalEventStore localEventStore, ILocalEventFactory localEventFactory, IVelnelorDesktopLogger logger, ICommandProcessor commandProcessor, IMessageHub messageHub)
        {
            _fileSystemEventStore = fileSystemEventStore;
            _localEventStore = localEventStore;
            _localEventFactory = localEventFactory;
            _commandProcessor = commandProcessor;
            _messageHub = messageHub;

            _log = logger.GetLog<LocalEventsCollector>();
        }

        public void CollectLocalEvents()
        {
            _log.Trace("Start collecting");

            // get the next event
            var fileSystemEvent = _fileSystemEventStore.PopEvent();

            // The loop ends on the first null from PopEvent, so an empty queue means no work, and
            // events that PopEvent returns during the loop are handled in the same call.
            while (fileSystemEvent != null)
            {
                // save it locally
                _log.LogInformation($"Found fileSystemEvent {fileSystemEvent.FilePath}");

                var localEvent = _localEventFactory.Create(fileSystemEvent);
                
                // The pause check runs for each event, so events popped after a pause begins also
                // raise the notification.
                if (_commandProcessor.IsPaused)
                {
                    _messageHub.Publish(new SaveDetectedWhilstNetworkUnavailable(fileSystemEvent.FilePath, Path.GetExtension(fileSystemEvent.FilePath), fileSystemEvent.FileSize, localEvent.SelfLink));
                }
                
                _localEventStore.Save(localEvent);

                // delete the processed event from memory
                fileSystemEvent = _fileSystemEventStore.PopEvent();
            }

            _log.Trace("Stop collecting");
        }
    }
}
