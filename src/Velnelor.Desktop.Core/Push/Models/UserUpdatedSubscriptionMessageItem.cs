/*
 * Subscription entry that asks for push updates about a user, identified by the user's self link.
 */
namespace Velnelor.Desktop.Core.Push.Models
{
    public class UserUpdatedSubscriptionMessageItem: PushSubscriptionMessageItem
    {
        public UserUpdatedSubscriptionMessageItem(Uri selfLink)
            : base(PushSubscriptionType.user, selfLink)
        {
        }
    }
}
