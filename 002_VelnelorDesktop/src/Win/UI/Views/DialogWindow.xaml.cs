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
        // Capture "owner" window
        Owner = Application.Current.MainWindow;
        // The owner must be shown so CenterOwner places the dialog on the owner's monitor.
        Owner.Show(); // fixing monitor position issue

        if (_dialogFormHelper.IsButtonNegativeVisible)
        {
            // Enter and Esc are mapped only when both buttons show; with one button, Esc just
            // closes with a false result.
            ButtonLeft.IsDefault = true;
            ButtonRight.IsCancel = true;
        }
        ButtonLeft.Visibility = Visibility.Visible;
        ButtonLeft.Content = _dialogFormHelper.ButtonPositiveText;

        ButtonRight.Visibility = _dialogFormHelper.IsButtonNegativeVisible
            ? Visibility.Visible
            : Visibility.Collapsed;
        ButtonRight.Content = _dialogFormHelper.ButtonNegativeText;

        var result = ShowDialog();
        // A null result means a button maps to something other than ButtonPositive, so it is
        // reported as negative.
        if (result == true) { return DialogFormResult.ButtonPositive; }
        if (result == null) { return DialogFormResult.ButtonNegative; }
        // False comes from closing the window without a button; it counts as negative only when a
        // negative button exists.
        return _dialogFormHelper.IsButtonNegativeVisible
            ? DialogFormResult.ButtonNegative
            : DialogFormResult.ButtonCancel;
    }

    /// <summary>
    /// Handles left button click
    /// </summary>
    private void OnLeftButtonClick(object sender, RoutedEventArgs e)
    {
        DialogResult = _dialogFormHelper.DialogResultLeft == Velnelor.Desktop.Core.UI.Dialogs.DialogResult.ButtonPositive ? true : null;
        Close();
    }

    /// <summary>
    /// Handles right button click
    /// </summary>
    private void OnRightButtonClick(object sender, RoutedEventArgs e)
    {
        DialogResult = _dialogFormHelper.DialogResultRight == Velnelor.Desktop.Core.UI.Dialogs.DialogResult.ButtonPositive ? true : null;
        Close();
    }

}
