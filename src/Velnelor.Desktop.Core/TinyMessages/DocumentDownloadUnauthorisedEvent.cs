/*
 * Bus message naming, by URI, a document whose download was refused as unauthorised.
 */
using System;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class DocumentDownloadUnauthorisedEvent : ITinyMessage
    {
        public DocumentDownloadUnauthorisedEvent(Uri documentUri)
        {
            DocumentUri = documentUri;
        }

        public Uri DocumentUri { get; set; }

        public object Sender { get; private set; }
    }
}
