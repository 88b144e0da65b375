namespace Velnelor.Desktop.Core.Services
{
    /// <summary>
    /// Raised by ICancellationTokenManager.CancelAllOperations, before the application token is
    /// cancelled.
    /// </summary>
    public class ShutdownRequestedEventArgs : EventArgs
    {
        public ShutdownRequestedEventArgs(DateTime requestedAtUtc)
        {
            RequestedAtUtc = requestedAtUtc;
        }

        public DateTime RequestedAtUtc { get; }
    }
}
