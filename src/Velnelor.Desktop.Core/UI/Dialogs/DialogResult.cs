/*
 * Two results with Cancel as 0, so an unset value reads as Cancel.
 */
namespace Velnelor.Desktop.Core.UI.Dialogs
{
	public enum DialogResult
	{
		Cancel,
		OK
	}
}
