/*
 * Carries one item's self link over TinyMessenger; only its type sets it apart from the added
 * message.
 */
using System;
using TinyMessenger;

namespace Velnelor.Desktop.Data.Events
{
    public class UIOfflineRemovedEvent : ITinyMessage
    {
        public UIOfflineRemovedEvent(Uri selfLink)
        {
            SelfLink = selfLink;
        }

        public Uri SelfLink { get; set; }
        public object Sender { get; private set; }
    }
}
