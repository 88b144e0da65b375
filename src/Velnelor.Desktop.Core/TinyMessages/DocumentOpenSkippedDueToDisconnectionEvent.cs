/*
 * Payload-free bus message signalling that a document open was skipped while disconnected.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class DocumentOpenSkippedDueToDisconnectionEvent : ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
