/*
 * Bus message describing a document downloaded read-only because it is locked, carrying the lock
 * owner's name with its file name, links, size and extension.
 */
using System;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class DocumentDownloadReadOnlyNotEditAsLockedEvent : ITinyMessage
    {
        public DocumentDownloadReadOnlyNotEditAsLockedEvent(string fileName, Uri documentSelfLink, Uri weblink, long fileSize, string fileExtension, string lockedByOwnerName)
        {
            FileName = fileName;
            DocumentSelfLink = documentSelfLink;
            LockedByOwnerName = lockedByOwnerName;
            WebLink = weblink;
            FileSize = fileSize;
            FileExtension = fileExtension;
        }

        public string FileName { get; set; }
        public Uri DocumentSelfLink { get; set; }
        public string LockedByOwnerName { get; set; }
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
