/*
 * Base for click actions that open a document. It holds the self link, the document and the latest
 * desktop file, and equality depends only on the runtime type plus the self link.
 */
using Velnelor.Desktop.Common.Model;
using System;

namespace Velnelor.Desktop.Core.UI.ClickActions;

public abstract class OpenFileActionBase : ClickAction
{
    protected OpenFileActionBase(Uri documentSelfLink, Document document, DesktopFile latestDesktopFile)
    {
        SelfLink = documentSelfLink;

        Document = document;

        LatestDesktopFile = latestDesktopFile;
    }

    public Uri SelfLink { get; private set; }

    public Document Document { get; set; }
    public DesktopFile LatestDesktopFile { get; set; }

    public override bool Equals(object obj)
    {
        if (obj is null)
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        // Because the runtime type must match, an editable action and a read-only action for the
        // same link are not equal; the static Equals also treats two null links as equal.
        return obj.GetType() == GetType() && Equals(SelfLink, (obj as OpenFileActionBase).SelfLink);
    }

    public override int GetHashCode()
    {
        // A null link hashes to zero, which stays consistent with Equals treating two null links
        // as equal.
        if (SelfLink is null)
            return 0;

        return SelfLink.GetHashCode();
    }
}
