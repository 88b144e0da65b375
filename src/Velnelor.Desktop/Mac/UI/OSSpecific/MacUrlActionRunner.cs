using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.ClickActions;

namespace Velnelor.Desktop.Mac.UI.OSSpecific;

/// <summary>
/// Runs click actions; a web address is opened with the link opener (the workspace, so the
/// user's default browser), as the sign-in page is, and every other action runs itself.
/// </summary>
public class MacUrlActionRunner : IUrlActionRunner
{
    private readonly IOpenLink _linkOpener;

    public MacUrlActionRunner(IOpenLink linkOpener)
    {
        _linkOpener = linkOpener;
    }

    public void Run(ClickAction openUriAction)
    {
        if (openUriAction is OpenUriAction openUri)
        {
            _linkOpener.Open(openUri.DocumentWebLink.AbsoluteUri);
            return;
        }

        openUriAction.Execute();
    }
}
