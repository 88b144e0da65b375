namespace Velnelor.Desktop.Core.Push
{
    public enum VelnelorPersistedConnectionStatus
    {
        /// <summary>
        /// Shares the first four members, in order, with VelnelorPushConnectionStatus; Unknown is
        /// extra.
        /// </summary>
        Disconnected,
        Connected,
        Connecting,
        Reconnecting,
        Unknown
    }
}
