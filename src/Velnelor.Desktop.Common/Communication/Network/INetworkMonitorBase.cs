/*
 * Reports through one boolean property whether a network connection is currently available.
 */
namespace Velnelor.Desktop.Common.Communication.Network
{
    public interface INetworkMonitorBase
    {
        bool IsNetworkAvailable { get; }
    }
}
