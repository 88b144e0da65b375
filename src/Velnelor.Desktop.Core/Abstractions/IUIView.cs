/*
 * Contract for a view that shows its UI, runs JavaScript, reloads its page and shuts down.
 */
namespace Velnelor.Desktop.Core.Abstractions
{
    public interface IUIView
    {
        void ShowUI();

        void ExecuteJavaScript(string script);

        void Shutdown();

        void ReloadPage();

        void FinishLoading();
    }
}
