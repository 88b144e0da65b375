/*
 * Payload-free bus message signalling that the application is exiting.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class ApplicationExitingEvent : ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
