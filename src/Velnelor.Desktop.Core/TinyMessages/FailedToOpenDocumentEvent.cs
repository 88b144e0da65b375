/*
 * Bus message reporting a document that failed to open, with its file name, extension and self
 * link.
 */
using System;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class FailedToOpenDocumentEvent : ITinyMessage
    {
        public FailedToOpenDocumentEvent(string fileName, string extension, Uri selfLink)
        {
            Extension = extension;
            Filename = fileName;
            DocumentSelfLink = selfLink;

        }

        public object Sender { get; private set; }
        public string Extension { get; private set; }
        public string Filename { get; private set; }
        /// <summary>
        /// Unlike Extension and Filename, the self link stays publicly settable after construction.
        /// </summary>
        public Uri DocumentSelfLink { get; set; }
    }
}
