/*
 * A TinyMessenger message that carries the description of a forbidden response, set once through
 * the constructor.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Client.Events
{
    public class ClientForbiddenEvent : ITinyMessage
    {
        public string Description { get; set; }

        public ClientForbiddenEvent(string description)
        {
            Description = description;
        }
        // <summary>
        // source of message
        // </summary>
        public object Sender { get; private set; }
    }
}
