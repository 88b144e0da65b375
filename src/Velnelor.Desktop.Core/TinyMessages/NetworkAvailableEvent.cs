/*
 * Bus message whose content is the DateTime at which the network became available.
 */
using System;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class NetworkAvailableEvent : GenericTinyMessage<DateTime>
    {
        public NetworkAvailableEvent(object sender, DateTime dateTImeChanged) : base(sender, dateTImeChanged)
        {
        }
    }
}
