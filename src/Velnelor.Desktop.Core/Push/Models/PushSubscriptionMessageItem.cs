/*
 * Base subscription entry. It stores the enum member's name as text, e.g. "document" for
 * PushSubscriptionType.document, next to the resource's self link.
 */
namespace Velnelor.Desktop.Core.Push.Models
{
    public class PushSubscriptionMessageItem
    {
        public PushSubscriptionMessageItem(PushSubscriptionType objectType, Uri selfLink)
        {
            subscriptionType = Enum.GetName(typeof(PushSubscriptionType), objectType);
            subscriptionId = selfLink;
        }

        public string subscriptionType { get; set; }
        public Uri subscriptionId { get; set; }
    }
}
