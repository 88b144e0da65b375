/*
 * Shows a generic dialog and returns the DialogFormResult that ended it.
 */
namespace Velnelor.Desktop.Core.UI.Dialogs
{
	public interface IDialogForm
	{
		DialogFormResult ShowGenericDialog();
	}
}
