/*
 * Payload-free bus message signalling that the sign-out button was clicked.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class SignOutButtonClickedEvent : ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
