/*
 * TinyMessenger message without payload, exposing only the Sender property.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages.UIEvent;

public class UIShowOnStartupMessageEvent : ITinyMessage
{
    public object Sender { get; private set; }
}
