/*
 * Bus message describing a document downloaded read-only because of its permissions, carrying its
 * name, self and web links, size and extension.
 */
using System;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class DocumentDownloadAsReadOnlyNotEditPermissionsEvent : ITinyMessage
    {
        public DocumentDownloadAsReadOnlyNotEditPermissionsEvent(string fileName, Uri documentSelfLink, Uri weblink, long fileSize, string fileExtension)
        {
            FileName = fileName;
            DocumentSelfLink = documentSelfLink;
            WebLink = weblink;
            FileSize = fileSize;
            FileExtension = fileExtension;
        }

        public string FileName { get; set; }
        public Uri DocumentSelfLink { get; set; }
        public object Sender { get; private set; }
        public Uri WebLink { get; set; }
        /// <summary>
        /// The constructor leaves FilePath null; it only holds a value if assigned afterwards.
        /// </summary>
        public string FilePath { get; set; }
        public long FileSize { get; set; }
        public string FileExtension { get; set; }
    }
}
