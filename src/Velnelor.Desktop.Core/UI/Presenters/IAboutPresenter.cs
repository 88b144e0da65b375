/*
 * Declares a presenter that fills in an AboutViewModel given by the caller.
 */
using Velnelor.Desktop.Core.ViewModels;

namespace Velnelor.Desktop.Core.UI.Presenters
{
    public interface IAboutPresenter
    {
        void DecorateModel(AboutViewModel model);
    }
}
