/*
 * TinyMessenger message with no payload apart from Sender.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages;

public class UIShowAboutEvent : ITinyMessage
{
    public object Sender { get; private set; }
}
