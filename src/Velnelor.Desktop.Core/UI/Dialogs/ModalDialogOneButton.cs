/*
 * Plain one-button dialog whose title and message come from the constructor and whose button text
 * is fixed.
 */
namespace Velnelor.Desktop.Core.UI.Dialogs
{
    public class ModalDialogOneButton : IModalDialogOneButton
    {
        public ModalDialogOneButton(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public string ButtonPositiveText => "OK";
    }
}
