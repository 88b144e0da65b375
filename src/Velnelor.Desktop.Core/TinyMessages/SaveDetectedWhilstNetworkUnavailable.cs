/*
 * Bus message describing a file save seen while the network is unavailable, with the file path,
 * extension, size and self link.
 */
using System;
using System.IO;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class SaveDetectedWhilstNetworkUnavailable : ITinyMessage
    {
        public SaveDetectedWhilstNetworkUnavailable(string filePath, string fileExtension, long fileSize, Uri selfLink)
        {
            FilePath = filePath;
            // Derives the name from the path, e.g. docs/plan.docx gives plan.docx; a null path
            // gives a null name.
            FileName = Path.GetFileName(filePath);
            FileExtension = fileExtension;
            FileSize = fileSize;
            DocumentSelfLink = selfLink;
        }

        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public long FileSize { get; set; }
        public string FilePath { get; private set; }
        public Uri DocumentSelfLink { get; set; }
        public object Sender { get; private set; }
    }
}
