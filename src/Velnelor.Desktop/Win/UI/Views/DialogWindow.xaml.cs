namespace Velnelor.Desktop.Win.UI.Views;

using System.Windows;

using Velnelor.Desktop.Core.UI.Dialogs;

/// <summary>
/// Interaction logic for DialogWindow.xaml
/// </summary>
public partial class DialogWindow : Window, IDialogForm
{
    private readonly IDialogFormHelper _dialogFormHelper;

    public DialogWindow(IDialogFormHelper dialogFormHelper)
    {
        _dialogFormHelper = dialogFormHelper;
        InitializeComponent();
    }

    /// <inheritdoc />
    public DialogFormResult ShowGenericDialog()
    {
        // Ensure this runs on the UI thread
        if (!CheckAccess())
        {
            // Dispatcher.Invoke blocks the calling thread until the modal dialog closes, so the
            // caller still gets the user's choice.
            return Dispatcher.Invoke(ShowDialogInternal);
        }

        return ShowDialogInternal();
    }

    private DialogFormResult ShowDialogInternal()
    {
        Title = _dialogFormHelper.Title;
        DialogMessage.Text = _dialogFormHelper.Message;
        // The main window owns the dialog only while it is shown (an owner must have been shown);
        // when it is hidden in the tray, the dialog is centred on the screen instead.
        var mainWindow = Application.Current.MainWindow;
        if (mainWindow != null && mainWindow.IsVisible)
        {
            Owner = mainWindow;
        }
        else
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        if (_dialogFormHelper.IsButtonNegativeVisible)
        {
            // Enter and Esc are mapped only when both buttons show; with one button, Esc just
            // closes with a false result.
            ButtonLeft.IsDefault = true;
            ButtonRight.IsCancel = true;
        }
        // Core's two-button form puts OK on the left and Cancel on the right; its one-button form
        // has only the right button, returning OK with the positive text.
        ButtonLeft.Visibility = _dialogFormHelper.IsButtonNegativeVisible
            ? Visibility.Visible
            : Visibility.Collapsed;
        ButtonLeft.Content = _dialogFormHelper.ButtonPositiveText;

        ButtonRight.Visibility = Visibility.Visible;
        ButtonRight.Content = _dialogFormHelper.IsButtonNegativeVisible
            ? _dialogFormHelper.ButtonNegativeText
            : _dialogFormHelper.ButtonPositiveText;

        var result = ShowDialog();
        // A button whose result is not OK leaves DialogResult unset, so its click reads as null or
        // as false below; both count as negative on a form that has a negative button.
        if (result == true) { return DialogFormResult.ButtonPositive; }
        if (result == null) { return DialogFormResult.ButtonNegative; }
        // False comes from closing the window without a button; it counts as negative only when a
        // negative button exists.
        return _dialogFormHelper.IsButtonNegativeVisible
            ? DialogFormResult.ButtonNegative
            : DialogFormResult.Cancel;
    }

    /// <summary>
    /// Handles left button click
    /// </summary>
    private void OnLeftButtonClick(object sender, RoutedEventArgs e)
    {
        DialogResult = _dialogFormHelper.DialogResultLeft == Velnelor.Desktop.Core.UI.Dialogs.DialogResult.OK ? true : null;
        Close();
    }

    /// <summary>
    /// Handles right button click
    /// </summary>
    private void OnRightButtonClick(object sender, RoutedEventArgs e)
    {
        DialogResult = _dialogFormHelper.DialogResultRight == Velnelor.Desktop.Core.UI.Dialogs.DialogResult.OK ? true : null;
        Close();
    }

}
