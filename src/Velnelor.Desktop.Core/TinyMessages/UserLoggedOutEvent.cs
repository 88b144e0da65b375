/*
 * TinyMessenger message with no payload besides its Sender property.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages;

public class UserLoggedOutEvent : ITinyMessage
{
    public object Sender { get; private set; }
}
