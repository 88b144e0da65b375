/*
 * Declares a presenter that takes an ApplicationState and exposes status text, a sign-in flag and
 * a connection flag.
 */
using Velnelor.Desktop.Core.UI.Traffic;

namespace Velnelor.Desktop.Core.UI.Presenters
{
    public interface IConnectionStatusPresenter
    {
        void ApplyApplicationStatus(ApplicationState state);
        string GetConnectionStatusText();
        bool SignedIn { get; }
        bool IsConnected { get; }
    }
}
