/*
 * Payload-free bus message asking to open the web application.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class UIOpenVelnelorWebEvent : ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
