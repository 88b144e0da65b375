/*
 * Fixed-text two-option dialog that asks whether the application should appear at computer
 * startup; the positive answer means appear and the negative answer means hide.
 */
namespace Velnelor.Desktop.Core.UI.Dialogs
{
    public class ShowOnStartupQuestionDialog : IModalDialogTwoOptions
    {
        public ShowOnStartupQuestionDialog()
        {
            ButtonPositiveText = "Yes, appear";
            ButtonNegativeText = "No, hide";
        }

        public string Title => "Launch Jalroro Collaboration Portal on startup";

        public string Message => "Would you like the Jalroro Collaboration Portal application to appear when you turn on your computer?";

        public string ButtonPositiveText { get; private set; }
        public string ButtonNegativeText { get; private set; }
    }
}
