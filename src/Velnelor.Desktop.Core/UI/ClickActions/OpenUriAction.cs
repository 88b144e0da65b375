/*
 * Open action built from a Uri: it passes the absolute URI string to the base and keeps the
 * original Uri as DocumentWebLink.
 */
using System;

namespace Velnelor.Desktop.Core.UI.ClickActions
{
    public class OpenUriAction : OpenAction
    {
        public OpenUriAction(Uri uri)
            : base(uri.AbsoluteUri)
        {
            DocumentWebLink = uri;
        }

        public Uri DocumentWebLink { get; private set; }
    }
}
