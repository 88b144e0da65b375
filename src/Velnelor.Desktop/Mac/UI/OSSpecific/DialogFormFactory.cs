using AppKit;
using Velnelor.Desktop.Core.UI.Dialogs;

namespace Velnelor.Desktop.Mac.UI.OSSpecific;

/// <summary>
/// Dialogs as alerts, and the file to upload from an open panel; both run modally on the main
/// thread and return the user's choice.
/// </summary>
public class DialogFormFactory : IDialogFormFactory
{
    private const nint ModalResponseOk = 1;

    public IDialogForm Create(DialogFormHelper helper)
    {
        return new AlertDialogForm(helper);
    }

    /// <summary>
    /// Null when the panel is cancelled.
    /// </summary>
    public string ShowOpenFileDialog()
    {
        string path = null;
        NSApplication.SharedApplication.InvokeOnMainThread(() =>
        {
            var panel = NSOpenPanel.OpenPanel;
            panel.CanChooseFiles = true;
            panel.CanChooseDirectories = false;
            panel.AllowsMultipleSelection = false;
            if (panel.RunModal() == ModalResponseOk)
            {
                path = panel.Url?.Path;
            }
        });
        return path;
    }
}
