/*
 * A TinyMessenger message that pairs an item's self link with an integer index, both passed to the
 * constructor.
 */
using System;
using TinyMessenger;

namespace Velnelor.Desktop.Data.Events
{
    public class UIRecentAddedEvent : ITinyMessage
    {
        public UIRecentAddedEvent(Uri selfLink, int index)
        {
            SelfLink = selfLink;
            Index = index;
        }

        public object Sender { get; private set; }
        public Uri SelfLink { get; set; }
        public int Index { get; set; }
    }
}
