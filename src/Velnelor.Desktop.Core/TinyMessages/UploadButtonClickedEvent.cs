/*
 * Signal-only TinyMessenger message; it carries nothing but Sender.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages;

public class UploadButtonClickedEvent : ITinyMessage
{
    public object Sender { get; private set; }
}
