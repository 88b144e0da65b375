/*
 * Bus message reporting application misconfiguration, with a settable text Reason.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class MisconfiguredApplicationEvent : ITinyMessage
    {
        public object Sender { get; private set; }
        public string Reason { get; set; }
    }
}
