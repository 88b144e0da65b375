/*
 * Carries a self link and an id computed once from its absolute URI; setting SelfLink later leaves
 * UriId unchanged.
 */
using Velnelor.Desktop.Core.Extensions;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages.UIEvent;

public class UIRecentRemovedEvent : ITinyMessage
{
    public UIRecentRemovedEvent(Uri selfLink)
    {
        SelfLink = selfLink;
        UriId = selfLink.AbsoluteUri.ToUIUriId();
    }

    public Uri SelfLink { get; set; }

    public object Sender { get; private set; }
    public object UriId { get; set; }
}
