/*
 * Refreshes one document that is kept for offline use. It resolves the document through the
 * document module, lets the content manager download its content if needed, and publishes UI
 * events. When the handler reaches its permission or deleted paths, it sends a remove-recent
 * command if a recent entry exists, asks the content manager to delete the local document and
 * metadata through a call conditioned on local events, and tells the UI the document is gone.
 * Compensation cancels the document's download on the traffic counter and flushes desktop metadata
 * records that fail the in-store validity check. The handler keeps no state of its own beyond its
 * injected stores and services.
 */
using System;
using System.Linq;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.CommandHandlers.Modules;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Events;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers
{
    public class RefreshOfflineDocumentCommandHandler : RetryableHandler<RefreshOfflineDocumentCommand>
    {
        private readonly IVelnelorApiFacade _apiFacade;
        private readonly IMetaDataStore _metadataStore;
        private readonly IContentManager _contentManager;
        private readonly ILocalEventStore _localEventsStore;
        private readonly IMessageHub _tinyMessengerHub;
        private readonly IRecentFileStore _recentFileStore;
        private readonly ICommandProcessor _commandProcessor;
        private readonly IDocumentModule _documentModule;
        private readonly ILogger _log;

        /// <summary>
        /// The base class receives the logger and configuration. The handler's own log is a typed
        /// logger taken from the same desktop logger.
        /// </summary>
        public RefreshOfflineDocumentCommandHandler(IVelnelorApiFacade apiFacade,
                                                    IVelnelorDesktopLogger logger,
                                                    IMetaDataStore metadataStore,
                                                    IContentManager contentManager,
                                                    ILocalEventStore localEventsStore,
                                                    IMessageHub tinyMessengerHub,
                                                    IConfiguration configuration,
                                                    IRecentFileStore recentFileStore,
                                                    ICommandProcessor commandProcessor,
                                                    IDocumentModule documentModule)
            : base(logger, configuration)
        {
            _apiFacade = apiFacade;
            _metadataStore = metadataStore;
            _contentManager = contentManager;
            _localEventsStore = localEventsStore;
            _tinyMessengerHub = tinyMessengerHub;
            _recentFileStore = recentFileStore;
            _commandProcessor = commandProcessor;
            _documentModule = documentModule;
            _log = logger.GetLog<RefreshOfflineDocumentCommandHandler>();
        }

        protected override void OnExecute(RefreshOfflineDocumentCommand command)
        {
            _log.LogDebug("Getting for offline file {0}", command.DocumentUri);

            // GetDocument returns a pair: the remote Document and an optional DesktopFile holding
            // the local record for the same URI.
            var documentTuple = _documentModule.GetDocument(command.DocumentUri);
            var remoteDocument = documentTuple.Document;
            // The local desktop record is preferred. When none exists, the remote document is
            // mapped into the local shape, so the content manager always gets a local-shaped
            // record alongside the remote one.
            var document = documentTuple.DesktopFile ?? remoteDocument.Map();
            
            // Both forms of the document go in, together with the API facade and the local event
            // store, tagged with the OfflineFile reason. The boolean result decides whether the
            // event below is published.
            var downloaded = _contentManager.DownloadIfNeeded(document, remoteDocument, _apiFacade, _localEventsStore, DownloadReasonTypes.OfflineFile);

            if (!downloaded)
            {
                // This is published only when DownloadIfNeeded returned false. It carries the
                // document mapped back to the common model and its title.
                _tinyMessengerHub.Publish(new OfflineDocumentNewContentDownloadedEvent(document.Map(), document.Title));
            }
            
            _log.LogDebug("Notifying UI of document refresh: {0}", remoteDocument.SelfLink);
            // Reached on every pass that gets this far, whether or not content was downloaded. The
            // event is keyed by the remote SelfLink, not by the command's URI.
            _tinyMessengerHub.Publish(new UISaveEvent(remoteDocument.SelfLink));
        }

        /// <summary>
        /// Runs the same three steps as the deleted path, in this order: drop the recent entry,
        /// delete the local copy, then notify the UI with the command's URI.
        /// </summary>
        protected override void OnVelnelorPermissionException(RefreshOfflineDocumentCommand command)
        {
            _log.LogDebug("Velnelor permission exception deleting local file {0}", command.DocumentUri);

            RemoveRecentFileIfNeeded(command.DocumentUri);
            _contentManager.DeleteDocumentAndMetaDataIfNoEvents(command.DocumentUri, _localEventsStore);
            _tinyMessengerHub.Publish(new UIDocumentDeletedEvent(command.DocumentUri));
        }

        protected override void OnVelnelorDeletedException(RefreshOfflineDocumentCommand command)
        {
            _log.LogDebug("Velnelor deleted exception deleting local file {0}", command.DocumentUri);
            
            RemoveRecentFileIfNeeded(command.DocumentUri);
            _contentManager.DeleteDocumentAndMetaDataIfNoEvents(command.DocumentUri, _localEventsStore);
            _tinyMessengerHub.Publish(new UIDocumentDeletedEvent(command.DocumentUri));
        }

        /// <summary>
        /// First stops the URI's download from being counted on the traffic counter. Then it
        /// flushes each desktop metadata record for the URI that IsValidInstore reports as not
        /// valid; valid records are left as they are.
        /// </summary>
        protected override void OnCompensation(RefreshOfflineDocumentCommand command, CommandFailureReason failureReason)
        {
            _contentManager.CancelDownloadOnTrafficCounter(command.DocumentUri);
            
            foreach (var desktopDocument in _metadataStore.GetDesktopFilesFor(command.DocumentUri).Where(desktopDocument => !desktopDocument.IsValidInstore()))
            {
                _log.LogInformation("Flushing {0}", desktopDocument.FilePath);

                _metadataStore.FlushDesktopMetadata(desktopDocument.FilePath);
            }
        }

        /// <summary>
        /// Does nothing when the recent store has no entry. The remove command needs that entry's
        /// DeleteLink, which this handler's command does not carry.
        /// </summary>
        private void RemoveRecentFileIfNeeded(Uri documentUri)
        {
            var recent = _recentFileStore.Get(documentUri);
            if (recent == null)
            {
                return;
            }

            _commandProcessor.Send(new DocumentRemoveRecentCommand(documentUri, recent.DeleteLink));
        }
    }
}
