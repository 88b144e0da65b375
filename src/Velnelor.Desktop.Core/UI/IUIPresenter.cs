/*
 * Presenter with one parameterless Show call that returns no result.
 */
namespace Velnelor.Desktop.Core.UI
{
    public interface IUIPresenter
    {
        void Show();
    }
}
