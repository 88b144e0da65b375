/*
 * Message that a document was unlocked, carrying its URI plus the action source parsed by the base
 * class.
 */
using System;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class DocumentUnLockedEvent : ActionedFromEventBase
    {
        public DocumentUnLockedEvent(Uri documentSelfUri, string actionedFrom) : base(actionedFrom)
        {
            DocumentUri = documentSelfUri;
        }

        public Uri DocumentUri { get; private set; }
    }
}
