/*
 * Bus message built from an OfflineDocument and a title, announcing that new content for the
 * offline document was downloaded.
 */
using System;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Model;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class OfflineDocumentNewContentDownloadedEvent : ITinyMessage
    {
        /// <summary>
        /// Copies the self link, file name and web link from the document into settable properties;
        /// a null document throws NullReferenceException.
        /// </summary>
        public OfflineDocumentNewContentDownloadedEvent(OfflineDocument file, string title)
        {
            OfflineFile = file;
            Title = title;
            SelfUri = file.DocumentSelfLink;
            FileName = file.FileName;
            WebLink = file.WebLink;
            Title = title;
        }

        public string FileName { get; set; }
        public OfflineDocument OfflineFile { get; private set; }
        public string Title { get; set; }
        public object Sender { get; private set; }
        public Uri SelfUri { get; set; }

        public Uri WebLink { get; set; }
    }
}
