/*
 * Declares a presenter whose single method builds a context menu.
 */
namespace Velnelor.Desktop.Core.UI.Presenters
{
	public interface IContextMenuPresenter
	{
		void CreateContextMenu();
	}
}
