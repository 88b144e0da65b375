/*
 * Bus message built from an OfflineDocument and a title, announcing that the document was
 * downloaded to disk.
 */
using System;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Model;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class OfflineDocumentOnDiskDownloadedEvent : ITinyMessage
    {
        /// <summary>
        /// Copies the self link, web link and file name from the document into settable properties;
        /// a null document throws NullReferenceException.
        /// </summary>
        public OfflineDocumentOnDiskDownloadedEvent(OfflineDocument file, string title)
        {
            OfflineFile = file;
            SelfUri = file.DocumentSelfLink;
            Title = title;
            WebLink = file.WebLink;
            FileName = file.FileName;
        }

        public string FileName { get; set; }
        public OfflineDocument OfflineFile { get; private set; }
        public string Title { get; set; }
        public object Sender { get; private set; }
        public Uri SelfUri { get; set; }

        public Uri WebLink { get; set; }
    }
}
