/*
 * Bus message carrying the list of removed offline documents; the list reference is stored as
 * given, not copied.
 */
using System.Collections.Generic;
using Velnelor.Desktop.Common.Model;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class OfflineDocumentsRemovedEvent : ITinyMessage
    {
        public OfflineDocumentsRemovedEvent(List<OfflineDocument> removedOfflineFiles)
        {
            RemovedOfflineFiles = removedOfflineFiles;
        }

        public List<OfflineDocument> RemovedOfflineFiles { get; set; }
        public object Sender { get; private set; }
    }
}
