/*
 * Payload-free bus message signalling that the application gained focus.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class ApplicationFocusedEvent : ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
