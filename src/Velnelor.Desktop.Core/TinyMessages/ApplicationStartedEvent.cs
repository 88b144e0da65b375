/*
 * Bus message carrying the ApplicationState as its content when the application starts.
 */
using Velnelor.Desktop.Core.UI;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class ApplicationStartedEvent : GenericTinyMessage<ApplicationState>
    {
        public ApplicationStartedEvent(object sender, ApplicationState content) : base(sender, content)
        {
        }
    }
}
