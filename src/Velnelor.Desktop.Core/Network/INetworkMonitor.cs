/*
 * Extends INetworkMonitorBase with a disconnect setter for API failures, an on-demand check, a
 * reconnecting flag and a NetworkStatus.
 */
using Velnelor.Desktop.Common.Communication.Network;

namespace Velnelor.Desktop.Core.Network
{
    public interface INetworkMonitor : INetworkMonitorBase
    {
        void SetDisconnectedStatusFromApi();
        void CheckNetworkAndRaiseEventIfNeeded();
        bool IsReconnecting { get; }
        NetworkStatus Status { get; }
    }
}
