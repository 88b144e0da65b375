/*
 * Refreshes one entry in the recent-documents list. It fetches the document, writes a recent-file
 * record when the stored one is missing or differs, subscribes the document to push updates, and
 * tells the UI to refresh. When the handler reaches its permission or deleted paths, it sends a
 * remove-recent command built from the command's own DeleteUri. If the document is also in the
 * offline store, it sends a remove-offline command as well. Both removals are handed to other
 * handlers through the command processor instead of being done here.
 */
using System;
using System.Linq;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.Push;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Events;

using DocumentExtension = Velnelor.Desktop.Common.Model.DocumentExtension;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers
{
    public class RefreshRecentDocumentCommandHandler : RetryableHandler<RefreshRecentDocumentCommand>
    {
        private readonly IVelnelorApiPushFacade _velnelorApiPushFacade;
        private readonly IRecentFileStore _recentFileStore;
        private readonly IOfflineFileStore _offlineFileStore;
        private readonly ICommandProcessor _commandProcessor;
        private readonly IDocumentModule _documentModule;
        private readonly IMessageHub _messageHub;
        private readonly ILogger _log;

        public RefreshRecentDocumentCommandHandler(IVelnelorDesktopLogger logger,
                                                   IConfiguration configuration,
                                                   IVelnelorApiPushFacade velnelorApiPushFacade,
                                                   IRecentFileStore recentFileStore,
                                                   IOfflineFileStore offlineFileStore,
                                                   ICommandProcessor commandProcessor,
                                                   IDocumentModule documentModule,
                                                   IMessageHub messageHub)
            : base(logger, configuration)
        {
            _log = logger.GetLog<RefreshRecentDocumentCommandHandler>();
            _commandProcessor = commandProcessor;
            _documentModule = documentModule;
            _velnelorApiPushFacade = velnelorApiPushFacade;
            _recentFileStore = recentFileStore;
            _offlineFileStore = offlineFileStore;
            _messageHub = messageHub;
        }

        protected override void OnExecute(RefreshRecentDocumentCommand command)
        {
            // Only the Document half of the pair is used; the local DesktopFile is ignored.
            var documentTuple = _documentModule.GetDocument(command.DocumentUri);
            // The store is updated before the push subscription and the UI event, so the entry is
            // already written when UISaveEvent goes out.
            UpdateRecentFileStore(documentTuple.Document, command);

            _log.LogDebug("Updating subscription to Push for document {0}", documentTuple.Document.SelfLink);
            // The subscription call is repeated on every execution, even when the recent entry was
            // unchanged.
            _velnelorApiPushFacade.SubscribeDocumentUpdateFor(documentTuple.Document.SelfLink);

            _log.LogDebug("Notifying UI of document refresh: {0}", documentTuple.Document.SelfLink);
            _messageHub.Publish(new UISaveEvent(documentTuple.Document.SelfLink));  
        }

        protected override void OnVelnelorPermissionException(RefreshRecentDocumentCommand command)
        {
            // Unlike the offline handler, this uses the DeleteUri carried by the command, so the
            // recent store is not looked up first.
            _commandProcessor.Send(new DocumentRemoveRecentCommand(command.DocumentUri, command.DeleteUri)); 
            RemoveOfflineFileIfNeeded(command.DocumentUri);
        }

        protected override void OnVelnelorDeletedException(RefreshRecentDocumentCommand command)
        {
            _commandProcessor.Send(new DocumentRemoveRecentCommand(command.DocumentUri, command.DeleteUri)); 
            RemoveOfflineFileIfNeeded(command.DocumentUri);
        }

        /// <summary>
        /// Finds the stored entry by SelfLink with SingleOrDefault, which throws if two entries
        /// share that SelfLink. A new record is written when no entry exists, or when its OpenedAt
        /// differs from DateAdded, or when its DeleteLink differs from DeleteUri. For example, an
        /// entry with the same date but a new delete link is overwritten. The date and delete link
        /// come from the command; every other field comes from the document.
        /// </summary>
        private void UpdateRecentFileStore(Common.Model.Document document, RefreshRecentDocumentCommand command)
        {
            var recent = _recentFileStore.GetRecentFiles().SingleOrDefault(x => x.SelfLink == document.SelfLink);
            if (recent == null || recent.OpenedAt != command.DateAdded || recent.DeleteLink != command.DeleteUri)
            {
                _log.LogDebug("Document {0} added to recent file store.", document.SelfLink);
                _recentFileStore.AddOrUpdateRecentFile(new Common.Model.RecentDocument
                {
                    SelfLink = document.SelfLink,
                    OpenedAt = command.DateAdded,
                    FileName = document.FileName,
                    WebLink = document.DocumentWebLink,
                    FileSize = document.Size,
                    Extension = document.Extension,
                    DeleteLink = command.DeleteUri
                });
            }
            else
            {
                // Reached only when the stored entry already has the same OpenedAt and DeleteLink
                // as the command; nothing is written.
                _log.LogDebug("Unable to add document {0} to recent file store.", document.SelfLink);
            }
        }

        /// <summary>
        /// The remove-offline command is sent only when the offline store holds the URI.
        /// </summary>
        private void RemoveOfflineFileIfNeeded(Uri documentUri)
        {
            var offline = _offlineFileStore.Get(documentUri);
            if (offline != null)
            {
                _commandProcessor.Send(new DocumentRemoveOfflineCommand(documentUri));
            }
        }
    }
}
