/*
 * Message that a document was removed from offline storage, carrying its URI plus the action
 * source parsed by the base class.
 */
using System;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class DocumentRemovedOfflineEvent : ActionedFromEventBase
    {
        public DocumentRemovedOfflineEvent(Uri documentSelfUri, string actionedFrom) : base(actionedFrom)
        {
            DocumentUri = documentSelfUri;
        }

        public Uri DocumentUri { get; private set; }
    }
}
