/*
 * Bus message announcing that a download started, built either from raw values or from a
 * DesktopFile and its Document.
 */
using Velnelor.Desktop.Common.Model;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class DocumentDownloadStartedEvent : ITinyMessage
    {
        /// <summary>
        /// Takes the name from the desktop file's ContentFileName, the size from the document and
        /// the extension via DocumentExtension.FileNameExtension; a null desktop file or document
        /// throws.
        /// </summary>
        public DocumentDownloadStartedEvent(DesktopFile desktopFile, Document document, bool readOnly): this 
            (desktopFile.ContentFileName, readOnly, document.Size, DocumentExtension.FileNameExtension(desktopFile))
        {
        }

        public DocumentDownloadStartedEvent(string fileName, bool readOnly, long fileSize, string fileExtension)
        {
            FileName = fileName;
            ReadOnly = readOnly;
            FileSize = fileSize;
            FileExtension = fileExtension;
        }

        public string FileName { get; set; }
        public bool ReadOnly { get; set; }
        public long FileSize { get; set; }
        public string FileExtension { get; set; }
        public object Sender { get; private set; }
    }
}
