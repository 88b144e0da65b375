/*
 * Payload-free bus message signalling that the quit button was clicked.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class UIQuitButtonClickedEvent : ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
