using System.Diagnostics;
using Velnelor.Desktop.Core.Abstractions;

namespace Velnelor.Desktop.Win.UI.OSSpecific;

/// <summary>
/// Opens a web address in the user's default browser.
/// </summary>
public class LinkOpener : IOpenLink
{
    public void Open(string url)
    {
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
}
