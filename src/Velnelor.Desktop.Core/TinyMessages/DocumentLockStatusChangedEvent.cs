/*
 * Bus message reporting a document's URI and whether it is now locked; both values are fixed at
 * construction.
 */
using System;
using TinyMessenger;
namespace Velnelor.Desktop.Core.TinyMessages
{
    public class DocumentLockStatusChangedEvent : ITinyMessage
    {
        public DocumentLockStatusChangedEvent(Uri documentUri, bool isLocked)
        {
            DocumentUri = documentUri;
            IsLocked = isLocked;
        }

        public object Sender { get; private set; }

        public Uri DocumentUri { get; private set; }

        public bool IsLocked { get; private set; }
    }
}
