/*
 * Hands out cancellation tokens tied to one application-lifetime source and one UI source linked
 * to it. Cancelling the application source cancels every token derived from it, UI tokens
 * included. The UI source is swapped under _lock so readers always get a current token, while
 * cancellation and disposal of the old source happen outside the lock.
 */
using System.Threading;

namespace Velnelor.Desktop.Core.Services
{
    /// <summary>
    /// Holds one application token and one UI token linked to it. Cancelling UI operations cancels
    /// the current UI token and starts a new one; cancelling all operations cancels both for good.
    /// </summary>
    public class CancellationTokenManager : ICancellationTokenManager, IDisposable
    {
        private readonly CancellationTokenSource _applicationSource = new CancellationTokenSource();
        private readonly object _lock = new object();
        private CancellationTokenSource _uiSource;

        public CancellationTokenManager()
        {
            _uiSource = CancellationTokenSource.CreateLinkedTokenSource(_applicationSource.Token);
        }

        public event EventHandler<ShutdownRequestedEventArgs>? ShutdownRequested;
        public event EventHandler<UIOperationsCancelledEventArgs>? UIOperationsCancelled;

        public CancellationToken ApplicationToken => _applicationSource.Token;

        public CancellationToken UIOperationToken
        {
            get { lock (_lock) return _uiSource.Token; }
        }

        public bool IsShuttingDown => _applicationSource.IsCancellationRequested;

        public CancellationToken CreateTimeoutToken(TimeSpan timeout)
        {
            // Not linked to the application token, so shutdown does not cancel it; only the
            // timeout does.
            return new CancellationTokenSource(timeout).Token;
        }

        public CancellationToken CreateApplicationTimeoutToken(TimeSpan timeout)
        {
            return CreateLinkedWithTimeout(timeout, ApplicationToken);
        }

        public CancellationToken CreateUITimeoutToken(TimeSpan timeout)
        {
            // Linked to the UI token current at this call, so a later CancelUIOperations still
            // cancels it.
            return CreateLinkedWithTimeout(timeout, UIOperationToken);
        }

        public CancellationToken CreateLinkedToken(params CancellationToken[] tokens)
        {
            return CancellationTokenSource.CreateLinkedTokenSource(tokens).Token;
        }

        public void CancelUIOperations()
        {
            CancellationTokenSource cancelled;
            lock (_lock)
            {
                cancelled = _uiSource;
                // Linked to the application token, so after shutdown the new UI token is already
                // cancelled.
                _uiSource = CancellationTokenSource.CreateLinkedTokenSource(_applicationSource.Token);
            }
            // Cancelled outside the lock so callbacks on the old token never run while the lock is
            // held; callers that read UIOperationToken before the swap hold the old token and see
            // it cancelled.
            cancelled.Cancel();
            cancelled.Dispose();
            UIOperationsCancelled?.Invoke(this, new UIOperationsCancelledEventArgs(DateTime.UtcNow));
        }

        public void CancelAllOperations()
        {
            // Makes repeated calls no-ops, so ShutdownRequested is raised once.
            if (IsShuttingDown)
                return;
            // Raised before cancelling, so handlers still see live tokens.
            ShutdownRequested?.Invoke(this, new ShutdownRequestedEventArgs(DateTime.UtcNow));
            // The UI token is linked to this one, so it is cancelled too.
            _applicationSource.Cancel();
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _uiSource.Dispose();
            }
            _applicationSource.Dispose();
        }

        private static CancellationToken CreateLinkedWithTimeout(TimeSpan timeout, CancellationToken token)
        {
            var source = CancellationTokenSource.CreateLinkedTokenSource(token);
            source.CancelAfter(timeout);
            return source.Token;
        }
    }
}
