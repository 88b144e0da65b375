/*
 * Warning dialog with one button and cancel, whose title and message come from the caller and
 * whose buttons are labelled Sign Out and Cancel, matching the parameter type of
 * ModalDialogDisplayer's exit confirmation.
 */
namespace Velnelor.Desktop.Core.UI.Dialogs
{
    public class WarningSignOutModalDialog : IModalDialogOneButtonAndCancel
    {
        public WarningSignOutModalDialog(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public string ButtonPositiveText => "Sign Out";

        public string ButtonNegativeText => "Cancel";
    }
}
