/*
 * Bus message for a click on an offline file, carrying the file's URI as a string and whether to
 * open it read-only.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class OfflineFileClickedEvent : ITinyMessage
    {
        public OfflineFileClickedEvent(string offlineFileUri, bool openReadOnly)
        {
            OfflineFileUri = offlineFileUri;
            OpenReadOnly = openReadOnly;
        }

        public string OfflineFileUri { get; set; }

        // true where document says read only.
        public bool OpenReadOnly { get; set; }
        public object Sender { get; private set; }
    }
}
