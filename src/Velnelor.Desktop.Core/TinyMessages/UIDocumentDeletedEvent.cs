/*
 * Bus message for a deleted document, carrying its URI and a UI identifier derived from the
 * absolute URI.
 */
using System;
using Velnelor.Desktop.Core.Extensions;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class UIDocumentDeletedEvent : ITinyMessage
    {
        public UIDocumentDeletedEvent(Uri documentUri)
        {
            DocumentUri = documentUri;
            // A null URI throws NullReferenceException when AbsoluteUri is read.
            UriId = documentUri.AbsoluteUri.ToUIUriId();
        }

        public Uri DocumentUri { get; private set; }
        public string UriId { get; set; }
        public object Sender { get; private set; }
    }
}
