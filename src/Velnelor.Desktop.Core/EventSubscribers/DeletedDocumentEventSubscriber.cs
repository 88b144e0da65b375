/*
 * Listens on the message hub for two document events and passes each event's document link or URI
 * to the deleted-document store's MarkAsDeleted. The constructor registers both handlers, so they
 * can fire once an instance is built.
 */
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.UI;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.EventSubscribers
{
    public class DeletedDocumentEventSubscriber : IDeletedDocumentEventSubscriber
    {
        private readonly IDeletedDocumentStore _deletedDocumentStore;
        public DeletedDocumentEventSubscriber(IMessageHub hub, IDeletedDocumentStore deletedDocumentStore)
        {
            // The store is assigned before subscribing because both handlers use it.
            _deletedDocumentStore = deletedDocumentStore;
            hub.Subscribe<UploadFailedBecauseDeletedEvent>(OnUploadFailedBecauseDeleted);
            hub.Subscribe<DocumentDownloadDeletedEvent>(OnDocumentDownloadDeleted);
        }

        private void OnUploadFailedBecauseDeleted(UploadFailedBecauseDeletedEvent evt)
        {
            // An event with a null link records nothing.
            if (evt.DocumentSelfLink != null)
            {
                _deletedDocumentStore.MarkAsDeleted(evt.DocumentSelfLink);
            }
        }

        private void OnDocumentDownloadDeleted(DocumentDownloadDeletedEvent evt)
        {
            // A null URI is skipped, like the null link above.
            if (evt.DocumentUri != null)
            {
                _deletedDocumentStore.MarkAsDeleted(evt.DocumentUri);
            }
        }
    }
}
