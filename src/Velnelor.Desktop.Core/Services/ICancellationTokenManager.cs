using System.Threading;

namespace Velnelor.Desktop.Core.Services
{
    /// <summary>
    /// Interface for managing cancellation tokens across the application
    /// </summary>
    public interface ICancellationTokenManager
    {
        /// <summary>
        /// Gets the application-wide cancellation token
        /// </summary>
        CancellationToken ApplicationToken { get; }

        /// <summary>
        /// Gets the UI operation cancellation token
        /// </summary>
        CancellationToken UIOperationToken { get; }

        /// <summary>
        /// Creates a new cancellation token that times out after the specified timeout
        /// </summary>
        /// <param name="timeout">Operation timeout</param>
        /// <returns>Cancellation token that will be cancelled on timeout</returns>
        CancellationToken CreateTimeoutToken(TimeSpan timeout);

        /// <summary>
        /// Creates an application-level timeout token
        /// </summary>
        /// <param name="timeout">Timeout duration</param>
        /// <returns>Cancellation token for application-level operations</returns>
        CancellationToken CreateApplicationTimeoutToken(TimeSpan timeout);

        /// <summary>
        /// Creates a UI-level timeout token
        /// </summary>
        /// <param name="timeout">Timeout duration</param>
        /// <returns>Cancellation token for UI operations</returns>
        CancellationToken CreateUITimeoutToken(TimeSpan timeout);

        /// <summary>
        /// Creates a linked cancellation token from multiple sources
        /// </summary>
        /// <param name="tokens">Cancellation tokens to link</param>
        /// <returns>Linked cancellation token</returns>
        CancellationToken CreateLinkedToken(params CancellationToken[] tokens);

        /// <summary>
        /// Cancels all UI operations
        /// </summary>
        void CancelUIOperations();

        /// <summary>
        /// Cancels all operations including application shutdown
        /// </summary>
        void CancelAllOperations();

        /// <summary>
        /// Gets whether application shutdown has been requested
        /// </summary>
        bool IsShuttingDown { get; }

        /// <summary>
        /// Event raised when shutdown is requested
        /// </summary>
        event EventHandler<ShutdownRequestedEventArgs>? ShutdownRequested;

        /// <summary>
        /// Event raised when UI operations are cancelled
        /// </summary>
        event EventHandler<UIOperationsCancelledEventArgs>? UIOperationsCancelled;
    }
}
