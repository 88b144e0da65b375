namespace Velnelor.Desktop.Core.Push.Models
{
    public enum VelnelorPushConnectionStatus
    {
        /// <summary>
        /// Values follow declaration order, matching the first four of
        /// VelnelorPersistedConnectionStatus.
        /// </summary>
        Disconnected,
        Connected,
        Connecting,
        Reconnecting
    }
}
