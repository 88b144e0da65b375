/*
 * TinyMessenger message whose Sender is supplied by the caller at construction.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages;

public class UserLoggedInEvent : ITinyMessage
{
    public UserLoggedInEvent(object sender)
    {
        Sender = sender;
    }

    public object Sender { get; private set; }
}
