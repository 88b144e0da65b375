/*
 * Mutable settings bag for one dialog form. ConfigureWith sets the title, message and icon. Then
 * one of the two setup methods sets button visibility, texts and results, and ModalDialogDisplayer
 * hands the result to the dialog form factory.
 */
namespace Velnelor.Desktop.Core.UI.Dialogs
{
    public class DialogFormHelper : IDialogFormHelper
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public DialogIcon? DialogIcon { get; set; }
        public bool IsButtonNegativeVisible { get; set; }
        public bool IsButtonPositiveVisible { get; set; }
        public DialogResult DialogResultRight { get; set; }
        public string ButtonPositiveText { get; set; }
        public string ButtonNegativeText { get; set; }
        public DialogResult DialogResultLeft { get; set; }

        /// <summary>
        /// Both buttons are shown; DialogResultLeft becomes OK and DialogResultRight becomes
        /// Cancel.
        /// </summary>
        public void SetupTwoButtonForm(string buttonPositiveText, string buttonNegativeText)
        {
            IsButtonNegativeVisible = true;
            IsButtonPositiveVisible = true;
            DialogResultRight = DialogResult.Cancel;
            DialogResultLeft = DialogResult.OK;
            ButtonPositiveText = buttonPositiveText;
            ButtonNegativeText = buttonNegativeText;
        }

        /// <summary>
        /// Only the positive button is shown, with DialogResultRight set to OK; ButtonNegativeText
        /// and DialogResultLeft keep whatever values they held before, which for a fresh helper are
        /// their defaults.
        /// </summary>
        public void SetupOneButtonForm(string button1Text)
        {
            IsButtonNegativeVisible = false;
            IsButtonPositiveVisible = true;
            DialogResultRight = DialogResult.OK;
            ButtonPositiveText = button1Text;
        }

        public void ConfigureWith(string title, string message, DialogIcon? dialogIcon)
        {
            Title = title;
            Message = message;
            DialogIcon = dialogIcon;
        }
    }
}
