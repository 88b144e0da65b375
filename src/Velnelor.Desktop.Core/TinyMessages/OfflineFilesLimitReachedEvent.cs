/*
 * Payload-free bus message signalling that the offline files limit was reached.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class OfflineFilesLimitReachedEvent : ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
