/*
 * Declares a presenter with a single parameterless UpdateTraffic method that returns nothing.
 */
namespace Velnelor.Desktop.Core.UI.Traffic
{
	public interface ITrafficPresenter
	{
		void UpdateTraffic();
	}
}
