/*
 * Bus message carrying the path of a file being dragged over the application.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class FileDraggedOverEvent : ITinyMessage
    {
        public FileDraggedOverEvent(string filePath)
        {
            FilePath = filePath;
        }

        public object Sender { get; private set; }
        public string FilePath { get; set; }
    }
}
