using AppKit;
using Foundation;
using Velnelor.Desktop.Core.Abstractions;

namespace Velnelor.Desktop.Mac.UI.OSSpecific;

/// <summary>
/// Opens a URL with the workspace, so the user's default browser (or the app that owns the scheme)
/// handles it.
/// </summary>
public class LinkOpener : IOpenLink
{
    public void Open(string url)
    {
        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
    }
}
