/*
 * Creates a dialog form from a DialogFormHelper and shows a file-open dialog that returns a
 * string.
 */
namespace Velnelor.Desktop.Core.UI.Dialogs
{
	public interface IDialogFormFactory
	{
		IDialogForm Create(DialogFormHelper helper);
		string ShowOpenFileDialog();
	}
}
