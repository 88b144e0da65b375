/*
 * A TinyMessenger message that carries one item's self link to subscribers of this message type.
 */
using System;
using TinyMessenger;

namespace Velnelor.Desktop.Data.Events
{
    public class UIOfflineAddedEvent : ITinyMessage
    {
        public UIOfflineAddedEvent(Uri selfLink)
        {
            SelfLink = selfLink;
        }

        public Uri SelfLink { get; set; }
        public object Sender { get; private set; }
    }
}
