/*
 * A TinyMessenger message that carries a local file path to subscribers of the hub, with the
 * file's name and extension when the three-argument constructor is used.
 */
using Velnelor.Desktop.Core.EventSubscribers;
using TinyMessenger;

namespace Velnelor.Desktop.Core.UI
{
    public class ShowVelnelorBrowseDialogEvent : ITinyMessage
    {
        /// <summary>
        /// Only the path is set here, so FileName and Extension stay null.
        /// </summary>
        public ShowVelnelorBrowseDialogEvent(string filePath)
        {
            this.FilePath = filePath;
        }

        public ShowVelnelorBrowseDialogEvent(string filePath, string fileName, string extension)
        {
            this.FilePath = filePath;
            this.FileName = fileName;
            this.Extension = extension;
        }

        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }

        // Just to comply with the interface, not used.
        public object Sender { get; private set; }
    }
}
