/*
 * Subscribe request wrapping subscription items. requestType is always "subscribe" and has no
 * setter, and objects holds the items passed to the constructor.
 */
using System.Collections.Generic;

namespace Velnelor.Desktop.Core.Push.Models
{
    public class PushSubscriptionMessage
    {
        public PushSubscriptionMessage(IEnumerable<PushSubscriptionMessageItem> subscriptions)
        {
            objects = subscriptions;
        }

        public string requestType
        {
            get { return "subscribe"; }
        }

        public IEnumerable<PushSubscriptionMessageItem> objects { get; set; }
    }
}
