/*
 * Payload-free bus message signalling that the API saturation reset time has passed.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class ApiSaturationResetTimeOverEvent : ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
