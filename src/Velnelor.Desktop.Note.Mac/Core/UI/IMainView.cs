/*
 * The main window as its callers use it: shown, and titled.
 */
namespace Velnelor.Desktop.Note.Core.UI
{
    public interface IMainView
    {
        void Show();
        void SetTitle(string title);
    }
}
