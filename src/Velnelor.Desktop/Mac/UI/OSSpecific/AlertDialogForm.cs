/*
 * Shows a dialog as a modal NSAlert on the main thread and turns the button the user pressed into
 * a DialogFormResult. The form's icon chooses the alert style.
 */
using AppKit;
using Velnelor.Desktop.Core.UI.Dialogs;

namespace Velnelor.Desktop.Mac.UI.OSSpecific;

/// <summary>
/// A dialog shown as a modal alert: the positive button first, then the negative one when the
/// form has it.
/// </summary>
public class AlertDialogForm : IDialogForm
{
    /// <summary>
    /// AppKit numbers an alert's responses by the order of AddButton calls: 1000 for the first
    /// button added and 1001 for the second.
    /// </summary>
    private const nint FirstButtonReturn = 1000;
    private const nint SecondButtonReturn = 1001;

    private readonly DialogFormHelper _helper;

    public AlertDialogForm(DialogFormHelper helper)
    {
        _helper = helper;
    }

    public DialogFormResult ShowGenericDialog()
    {
        // Cancel stays the result when the response matches neither button code.
        var result = DialogFormResult.Cancel;
        // InvokeOnMainThread waits for the block to finish, so result is set before it is
        // returned.
        NSApplication.SharedApplication.InvokeOnMainThread(() =>
        {
            var alert = new NSAlert
            {
                MessageText = _helper.Title ?? string.Empty,
                InformativeText = _helper.Message ?? string.Empty,
                AlertStyle = _helper.DialogIcon switch
                {
                    DialogIcon.Error => NSAlertStyle.Critical,
                    DialogIcon.Warning => NSAlertStyle.Warning,
                    _ => NSAlertStyle.Informational
                }
            };
            // Added first, so pressing it returns FirstButtonReturn.
            alert.AddButton(_helper.ButtonPositiveText);
            if (_helper.IsButtonNegativeVisible)
            {
                alert.AddButton(_helper.ButtonNegativeText);
            }

            var response = alert.RunModal();
            if (response == FirstButtonReturn)
            {
                result = DialogFormResult.ButtonPositive;
            }
            else if (response == SecondButtonReturn)
            {
                result = DialogFormResult.ButtonNegative;
            }
        });
        return result;
    }
}
