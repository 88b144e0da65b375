/*
 * Payload-free bus message asking for a workspace to be created.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class CreateWorkspaceEvent : ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
