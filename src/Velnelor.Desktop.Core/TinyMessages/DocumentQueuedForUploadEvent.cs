/*
 * Bus message whose content is the self link of a document queued for upload.
 */
using System;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class DocumentQueuedForUploadEvent : GenericTinyMessage<Uri>
    {
        public DocumentQueuedForUploadEvent(object sender, Uri selfLink) : base(sender, selfLink)
        {
        }
    }
}
