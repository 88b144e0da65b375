/*
 * Signal-only TinyMessenger message exposing just the Sender property.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages;

public class WorkspacesUpdatedEvent : ITinyMessage
{
    public object Sender { get; private set; }
}
