/*
 * Payload-free bus message signalling that a dragged file left the drop area.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class FileDragLeaveEvent : ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
