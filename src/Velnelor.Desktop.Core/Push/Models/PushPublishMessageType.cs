/*
 * Five publish message kinds with implicit values 0 to 4, named in lower camel case.
 */
namespace Velnelor.Desktop.Core.Push.Models
{
    public enum PushPublishMessageType
    {
        documentContentUploaded, 
        offlineItemCreated,
        offlineItemDeleted,
        documentMetaDataChanged,
        recentItemsChanged
    }
}
