namespace Velnelor.Desktop.Core.Services
{
    /// <summary>
    /// Raised by ICancellationTokenManager.CancelUIOperations after the UI token was cancelled and
    /// replaced.
    /// </summary>
    public class UIOperationsCancelledEventArgs : EventArgs
    {
        public UIOperationsCancelledEventArgs(DateTime cancelledAtUtc)
        {
            CancelledAtUtc = cancelledAtUtc;
        }

        public DateTime CancelledAtUtc { get; }
    }
}
