/*
 * Runs the given ClickAction and returns nothing to the caller.
 */
using Velnelor.Desktop.Core.UI.ClickActions;

namespace Velnelor.Desktop.Core.UI
{
    public interface IUrlActionRunner
    {
        void Run(ClickAction openUriAction);
    }
}
