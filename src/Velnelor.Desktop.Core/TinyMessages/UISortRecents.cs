/*
 * Payload-free message whose Sender property is get-only.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages;

public class UISortRecents : ITinyMessage
{
    public object Sender { get; }
}
