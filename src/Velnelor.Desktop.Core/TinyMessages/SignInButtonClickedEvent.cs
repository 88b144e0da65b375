/*
 * Payload-free bus message signalling that the sign-in button was clicked.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class SignInButtonClickedEvent : ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
