/*
 * Bus message that a jitter delay has ended, carrying its JitterDelayTypes value in JitterTypes,
 * fixed at construction.
 */
using Velnelor.Desktop.Core.Jitter;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class JitterEndedEvent : ITinyMessage
    {
        public JitterEndedEvent(JitterDelayTypes jitterType)
        {
            JitterTypes = jitterType;
        }

        public object Sender { get; private set; }

        public JitterDelayTypes JitterTypes { get; private set; }
    }
}
