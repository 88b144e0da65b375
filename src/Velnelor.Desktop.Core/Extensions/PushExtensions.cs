/*
 * Maps SignalR hub connection states onto the app's own push connection status.
 */
using Velnelor.Desktop.Core.Push.Models;
using Microsoft.AspNetCore.SignalR.Client;

namespace Velnelor.Desktop.Core.Extensions;

public static class PushExtensions
{
	/// <summary>
	/// Any enum value not listed by name falls to the default arm and is reported as Disconnected.
	/// </summary>
	public static VelnelorPushConnectionStatus ToVelnelorPushState(this HubConnectionState state) => state switch
	{
		HubConnectionState.Connected => VelnelorPushConnectionStatus.Connected, 
		HubConnectionState.Connecting => VelnelorPushConnectionStatus.Connecting, 
		HubConnectionState.Disconnected => VelnelorPushConnectionStatus.Disconnected, 
		HubConnectionState.Reconnecting => VelnelorPushConnectionStatus.Reconnecting, 
		_ => VelnelorPushConnectionStatus.Disconnected, 
	};
}
