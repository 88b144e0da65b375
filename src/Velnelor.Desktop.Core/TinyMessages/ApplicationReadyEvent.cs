/*
 * Payload-free bus message for application readiness, passing its sender to TinyMessageBase.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class ApplicationReadyEvent : TinyMessageBase
    {
        public ApplicationReadyEvent(object sender) : base(sender)
        {
        }
    }
}
