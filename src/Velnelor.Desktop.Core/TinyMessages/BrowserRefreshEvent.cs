/*
 * Payload-free bus message asking for a browser refresh.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class BrowserRefreshEvent : ITinyMessage
    {
        public object Sender { get; private set; }
    }
}
