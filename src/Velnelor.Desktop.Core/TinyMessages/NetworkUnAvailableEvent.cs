using System;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    /// <summary>
    /// Content is the time the network went away.
    /// </summary>
    public class NetworkUnAvailableEvent : GenericTinyMessage<DateTime>
    {
        public NetworkUnAvailableEvent(object sender, DateTime dateTImeChanged) : base(sender, dateTImeChanged)
        {
        }

        // means that a user attempted to contact the API, and this failed
        public bool IsFromApiCallNotNetworkCheck { get; set; }
    }
}
