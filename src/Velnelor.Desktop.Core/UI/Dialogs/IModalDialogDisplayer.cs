/*
 * Declares how core code asks a front end for modal dialogs. Each dialog interface adds one button
 * text to the one it extends. The displayer answers with a bool, a file path, or the ClickAction
 * callbacks.
 */
using Velnelor.Desktop.Core.UI.ClickActions;

namespace Velnelor.Desktop.Core.UI.Dialogs
{
    public interface IModalDialogDisplayer
    {
		/// <summary>
		/// The answer comes back through the ClickAction arguments, not a return value, and
		/// actionOnNo may be left null.
		/// </summary>
		void ShowYesNoDialog(IModalDialogTwoOptions dialog, ClickAction actionOnYes, ClickAction actionOnNo = null);
		bool ConfirmUserWantsToExitAfterWarning(IModalDialogOneButtonAndCancel dialog);
		bool ShowOkDialog(IModalDialogOneButton dialog);
		string ShowOpenFileDialog();
        bool IsOpen { get; set; }
    }

	public interface IModalDialogOneButton
	{
		string Title { get; }
		string Message { get; }
		string ButtonPositiveText { get; }
	}

	public interface IModalDialogTwoOptions : IModalDialogOneButton
	{
		string ButtonNegativeText { get; }
	}

	/// <summary>
	/// A warning whose positive button goes ahead and whose negative button cancels.
	/// </summary>
	public interface IModalDialogOneButtonAndCancel : IModalDialogTwoOptions
	{
	}
}
