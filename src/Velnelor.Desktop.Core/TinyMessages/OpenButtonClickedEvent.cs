/*
 * Payload-free bus message signalling that the open button was clicked.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class OpenButtonClickedEvent : ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
