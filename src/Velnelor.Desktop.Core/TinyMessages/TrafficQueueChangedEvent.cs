/*
 * Payload-free bus message signalling that the transfer queue changed.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class TrafficQueueChangedEvent :ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
