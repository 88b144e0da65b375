/*
 * Three dialog outcomes; ButtonPositive is 0 and is therefore the default value.
 */
namespace Velnelor.Desktop.Core.UI.Dialogs
{
	public enum DialogFormResult
	{
		ButtonPositive,
		ButtonNegative,
		Cancel
	}
}
