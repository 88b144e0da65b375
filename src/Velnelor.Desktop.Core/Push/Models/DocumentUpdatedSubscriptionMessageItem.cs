/*
 * Subscription entry that asks for push updates about one document, identified by its self link.
 */
namespace Velnelor.Desktop.Core.Push.Models
{
    public class DocumentUpdatedSubscriptionMessageItem: PushSubscriptionMessageItem
    {
        public DocumentUpdatedSubscriptionMessageItem(Uri selfLink)
            : base(PushSubscriptionType.document, selfLink)
        {
        }
    }
}
