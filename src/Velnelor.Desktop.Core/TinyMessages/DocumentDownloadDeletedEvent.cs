/*
 * Bus message naming, by URI, a document whose download found it deleted; the URI is fixed at
 * construction.
 */
using System;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class DocumentDownloadDeletedEvent : ITinyMessage
    {
        public DocumentDownloadDeletedEvent(Uri documentUri)
        {
            DocumentUri = documentUri;
        }

        public Uri DocumentUri { get; private set; }

        public object Sender { get; private set; }
    }
}
