/*
 * Shape of an incoming push notification, deserialized from JSON; the processor validates
 * messageType and dispatches on it.
 */
namespace Velnelor.Desktop.Core.Push.Models
{
    public class PushPublishMessage
    {
        public string subscriptionType { get; set; }
        public Uri subscriptionId { get; set; }
        public string documentMetaDataChangeType { get; set; }
        public string messageType { get; set; }
        public Uri objectId { get; set; }
    }
}
