/*
 * Bus message naming, by URI, a document whose download failed with an unrecognised error.
 */
using System;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class DocumentDownloadUnknownErrorEvent : ITinyMessage
    {
        public DocumentDownloadUnknownErrorEvent(Uri documentUri)
        {
            DocumentUri = documentUri;
        }

        public Uri DocumentUri { get; set; }

        public object Sender { get; private set; }
    }
}
