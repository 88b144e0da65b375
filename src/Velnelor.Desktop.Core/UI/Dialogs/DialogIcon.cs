/*
 * Information is 0 and Warning is 1; Error implicitly follows as 2.
 */
namespace Velnelor.Desktop.Core.UI.Dialogs
{
	public enum DialogIcon
	{
		Information = 0,
		Warning = 1,
		Error
	}
}
