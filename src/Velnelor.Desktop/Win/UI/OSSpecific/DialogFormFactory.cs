using System.Windows;
using Microsoft.Win32;
using Velnelor.Desktop.Core.UI.Dialogs;
using Velnelor.Desktop.Win.UI.Views;

namespace Velnelor.Desktop.Win.UI.OSSpecific;

/// <summary>
/// Makes Core's modal dialogs as DialogWindow and shows the open-file dialog, both on the UI thread
/// whichever thread asks.
/// </summary>
public class DialogFormFactory : IDialogFormFactory
{
    public IDialogForm Create(DialogFormHelper helper)
    {
        return Application.Current.Dispatcher.Invoke(() => new DialogWindow(helper));
    }

    /// <summary>
    /// The chosen file's path, or an empty string when the user cancels.
    /// </summary>
    public string ShowOpenFileDialog()
    {
        return Application.Current.Dispatcher.Invoke(() =>
        {
            var dialog = new OpenFileDialog();
            return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
        });
    }
}
