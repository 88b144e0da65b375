/*
 * Bus message naming, by URI, a document whose download hit a conflict; the URI is fixed at
 * construction.
 */
using System;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class DocumentDownloadConflictEvent : ITinyMessage
    {
        public DocumentDownloadConflictEvent(Uri documentUri)
        {
            DocumentUri = documentUri;
        }

        public Uri DocumentUri { get; private set; }

        public object Sender { get; private set; }
    }
}
