/*
 * Bus message that a jitter delay has started, carrying its JitterDelayTypes value in JitterType,
 * fixed at construction.
 */
using Velnelor.Desktop.Core.Jitter;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class JitterStartedEvent : ITinyMessage
    {
        public object Sender { get; private set; }

        public JitterDelayTypes JitterType { get; private set; }

        public JitterStartedEvent(JitterDelayTypes jitterType)
        {
            JitterType = jitterType;
        }
    }
}
