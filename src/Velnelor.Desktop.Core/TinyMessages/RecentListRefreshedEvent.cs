/*
 * Payload-free bus message, passing its sender to TinyMessageBase, announcing that the recent list
 * was refreshed.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class RecentListRefreshedEvent : TinyMessageBase
    {
        public RecentListRefreshedEvent(object sender) : base(sender)
        {
        }
    }
}
