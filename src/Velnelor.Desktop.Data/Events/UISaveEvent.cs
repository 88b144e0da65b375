/*
 * Carries one item's self link over TinyMessenger under the save message type.
 */
using System;
using TinyMessenger;

namespace Velnelor.Desktop.Data.Events
{
    public class UISaveEvent : ITinyMessage
    {
        public UISaveEvent(Uri selfLink)
        {
            SelfLink = selfLink;
        }

        public Uri SelfLink { get; set; }
        public object Sender { get; private set; }
    }
}
