/*
 * A TinyMessenger message that carries a user's link, an avatar link and a file path escaped for
 * use in a URI.
 */
using System;
using TinyMessenger;

namespace Velnelor.Desktop.Data.Events
{
    public class UIUserUpdatedEvent : ITinyMessage
    {
        public UIUserUpdatedEvent() { }

        public UIUserUpdatedEvent(Uri userSelfLink, Uri avatarLink, string unescapedFilePath)
        {
            UserSelfLink = userSelfLink;
            // Stores the path after escaping, so "a b.png" becomes "a%20b.png"; a null path throws
            // ArgumentNullException.
            UnescapedFilePath = Uri.EscapeDataString(unescapedFilePath);
            AvatarLink = avatarLink;
        }

        public Uri UserSelfLink { get; set; }
        public string UnescapedFilePath { get; set; }
        public Uri AvatarLink { get; set; }
        public object Sender { get; private set; }
    }
}
