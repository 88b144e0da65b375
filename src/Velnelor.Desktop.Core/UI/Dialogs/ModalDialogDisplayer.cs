/*
 * Shows modal dialogs and turns the user's answer into click actions or booleans. Each public show
 * method builds a form through GetDialog with a fixed icon: Information for yes/no, Warning for
 * exit and Error for OK. It then sets IsOpen to true around the blocking ShowGenericDialog call
 * and sets it back to false. Only the exit confirmation checks IsOpen first. The open-file dialog
 * goes straight to the form factory.
 */
using Velnelor.Desktop.Core.UI.ClickActions;

namespace Velnelor.Desktop.Core.UI.Dialogs
{
    public class ModalDialogDisplayer : IModalDialogDisplayer
    {
        private readonly IDialogFormFactory _dialogFormFactory;
        private readonly IUrlActionRunner _actionRunner;

        public ModalDialogDisplayer(IDialogFormFactory dialogFormFactory, IUrlActionRunner actionRunner)
        {
            _dialogFormFactory = dialogFormFactory;
            _actionRunner = actionRunner;

            IsOpen = false;
        }

        public bool IsOpen { get; set; }

        /// <summary>
        /// A positive answer runs actionOnYes through the URL action runner. A negative answer runs
        /// actionOnNo only when one is given. Any other result, such as Cancel, runs nothing.
        /// </summary>
        public void ShowYesNoDialog(IModalDialogTwoOptions dialog, ClickAction actionOnYes, ClickAction actionOnNo = null)
        {
            var dialogForm = GetDialog(dialog, DialogIcon.Information);

            IsOpen = true;

            var result = dialogForm.ShowGenericDialog();

            IsOpen = false;

            if (result == DialogFormResult.ButtonPositive)
            {
                _actionRunner.Run(actionOnYes);
                return;
            }

            if (result == DialogFormResult.ButtonNegative)
            {
                if (actionOnNo != null)
                {
                    _actionRunner.Run(actionOnNo);
                }
            }
        }

        public bool ConfirmUserWantsToExitAfterWarning(IModalDialogOneButtonAndCancel dialog)
        {
            // While another dialog from this displayer is open, the exit prompt is not shown and
            // counts as declined.
            if (IsOpen)
                return false;

            var dialogForm = GetDialog(dialog, DialogIcon.Warning);

            IsOpen = true;

            var result = dialogForm.ShowGenericDialog();

            IsOpen = false;

            // Only the positive button confirms the exit; negative or Cancel returns false.
            return result == DialogFormResult.ButtonPositive;
        }

        public bool ShowOkDialog(IModalDialogOneButton dialog)
        {
            var dialogForm = GetDialog(dialog, DialogIcon.Error);

            IsOpen = true;

            var result = dialogForm.ShowGenericDialog();

            IsOpen = false;

            // Any result except Cancel returns true, so both the positive and the negative button
            // count as acknowledged.
            return result != DialogFormResult.Cancel;
        }

        public string ShowOpenFileDialog()
        {
            return _dialogFormFactory.ShowOpenFileDialog();
        }

        private IDialogForm GetDialog(IModalDialogOneButton dialog, DialogIcon dialogIcon)
        {
            // The as-cast gives null for dialogs that do not implement IModalDialogTwoOptions, and
            // that selects the single-button layout below.
            var dialogTwoOptions = dialog as IModalDialogTwoOptions;

            var dialogFormHelper = new DialogFormHelper();
            dialogFormHelper.ConfigureWith(dialog.Title, dialog.Message, dialogIcon);

            if (dialogTwoOptions != null)
            {
                dialogFormHelper.SetupTwoButtonForm(dialogTwoOptions.ButtonPositiveText, dialogTwoOptions.ButtonNegativeText);
            }
            else
            {
                dialogFormHelper.SetupOneButtonForm(dialog.ButtonPositiveText);
            }

            return _dialogFormFactory.Create(dialogFormHelper);
        }
    }
}
