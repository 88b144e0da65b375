/*
 * Payload-free bus message asking for or announcing an application restart.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class ApplicationRestartEvent : ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
