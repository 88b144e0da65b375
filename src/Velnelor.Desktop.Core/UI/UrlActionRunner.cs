/*
 * Runs a click action by calling its Execute method, with no checks or handling around it.
 */
using Velnelor.Desktop.Core.UI.ClickActions;

namespace Velnelor.Desktop.Core.UI
{
    public class UrlActionRunner : IUrlActionRunner
    {
        public void Run(ClickAction openUriAction)
        {
            openUriAction.Execute();
        }
    }
}
