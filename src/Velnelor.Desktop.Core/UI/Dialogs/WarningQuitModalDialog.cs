/*
 * Warning dialog with one button and cancel, whose title and message come from the caller and
 * whose buttons are labelled Close and Cancel; ModalDialogDisplayer's exit confirmation takes
 * dialogs of this kind.
 */
namespace Velnelor.Desktop.Core.UI.Dialogs
{
    public class WarningQuitModalDialog : IModalDialogOneButtonAndCancel
    {
        public WarningQuitModalDialog(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public string ButtonPositiveText => "Close";
        public string ButtonNegativeText => "Cancel";
    }
}
