/*
 * Declares a login presenter that opens a sign-in page and fills a version view model.
 */
using Velnelor.Desktop.Core.ViewModels;

namespace Velnelor.Desktop.Core.UI.Presenters
{
	public interface ILoginViewPresenter
	{
		void OpenSignInPage();
		void DecorateModel(VersionEnvironmentViewModel model);
	}
}
