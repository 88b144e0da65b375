/*
 * Wraps a synchronous adapter so that each of its calls runs on the thread pool and returns a
 * task, for callers that must not block. The data getters share one pattern. Each checks disposal,
 * waits for one of ten semaphore slots, and runs the synchronous call inside Task.Run. A null
 * result or any failure other than cancellation becomes a fixed empty JSON value of the matching
 * shape, while cancellation is rethrown. The two command-style methods skip the semaphore and
 * rethrow failures, and Dispose disposes the semaphore so later async calls fail with
 * ObjectDisposedException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.TinyMessages.UIEvent;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Adapters
{
    public class AsyncJavascriptAdaptor : IAsyncJavascriptAdaptor, IDisposable
    {
        private readonly IJavascriptAdaptor _syncAdapter;
        private readonly ILogger<AsyncJavascriptAdaptor> _logger;
        private readonly IMessageHub _messageHub;
        private readonly ICommandProcessor _commandProcessor;
        /// <summary>
        /// Caps how many getter calls are in flight at once. Every getter that acquires a slot
        /// gives it back in its finally block, so the count returns to 10 whether the call
        /// succeeds, fails or is cancelled mid-run.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        /// <summary>
        /// Volatile so that a Dispose on one thread is seen by ThrowIfDisposed on another without a
        /// lock. It is set only after the semaphore has been disposed.
        /// </summary>
        private volatile bool _disposed;

        public AsyncJavascriptAdaptor(IJavascriptAdaptor syncAdapter, ILogger<AsyncJavascriptAdaptor> logger, IMessageHub messageHub, ICommandProcessor commandProcessor)
        {
            _syncAdapter = syncAdapter ?? throw new ArgumentNullException(nameof(syncAdapter));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _messageHub = messageHub ?? throw new ArgumentNullException(nameof(messageHub));
            _commandProcessor = commandProcessor ?? throw new ArgumentNullException(nameof(commandProcessor));
            // Initial and maximum count are both 10. With eleven overlapping getters, the eleventh
            // waits asynchronously until one of the first ten releases its slot.
            _semaphore = new SemaphoreSlim(10, 10); // Allow up to 10 concurrent operations
        }

        public async Task<string> GetRecentsAsync(CancellationToken cancellationToken = default)
        {
            // Because the method is async, this ObjectDisposedException is stored on the returned
            // task rather than thrown at the call site, as are the argument checks in later
            // getters.
            ThrowIfDisposed();

            // The wait sits outside the try. A wait cancelled by the token throws
            // OperationCanceledException without reaching the finally, so it never releases a slot
            // it did not take.
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                _logger.LogDebug("Getting recents asynchronously");

                // Passing the token to Task.Run cancels the work if it has not started yet, and
                // the check inside covers the gap before the synchronous call begins. Once
                // GetRecents is running, this code cannot interrupt it.
                var result = await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return _syncAdapter.GetRecents();
                }, cancellationToken).ConfigureAwait(false);

                _logger.LogDebug("Retrieved recents successfully");
                // A null result becomes an empty array, the same value returned on failure, so
                // callers never receive null.
                return result ?? "[]";
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("Get recents cancelled");
                // Cancellation is rethrown instead of being mapped to the empty result, so the
                // caller can tell an abandoned request from an empty list. This catch has to
                // precede the general one, which would otherwise catch it first.
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get recents");
                // Any other failure is logged and hidden from the caller, who gets the same empty
                // array as for a null result.
                return "[]";
            }
            finally
            {
                // Runs on every path after a successful wait, including the rethrow of
                // cancellation.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Follows the same slot, cancellation and fallback pattern as GetRecentsAsync, with an
        /// empty array as the fallback.
        /// </summary>
        public async Task<string> GetBookmarksAsync(CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                _logger.LogDebug("Getting bookmarks asynchronously");

                var result = await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return _syncAdapter.GetBookmarks();
                }, cancellationToken).ConfigureAwait(false);

                _logger.LogDebug("Retrieved bookmarks successfully");
                return result ?? "[]";
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("Get bookmarks cancelled");
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get bookmarks");
                return "[]";
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Falls back to an empty object rather than an array, both for a null result and for a
        /// failure.
        /// </summary>
        public async Task<string> GetAllWorkspacesAsync(CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                _logger.LogDebug("Getting all workspaces asynchronously");

                var result = await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return _syncAdapter.GetAllWorkspaces();
                }, cancellationToken).ConfigureAwait(false);

                _logger.LogDebug("Retrieved all workspaces successfully");
                return result ?? "{}";
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("Get all workspaces cancelled");
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get all workspaces");
                return "{}";
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<string> GetDocumentAsync(string selfLink, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            // Checked before the semaphore wait and outside the try. An empty link therefore
            // faults the returned task with ArgumentException instead of yielding the "{}"
            // fallback, and it takes no slot.
            if (string.IsNullOrEmpty(selfLink))
                throw new ArgumentException("Self link cannot be null or empty", nameof(selfLink));

            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                _logger.LogDebug("Getting document asynchronously: {SelfLink}", selfLink);

                var result = await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // selfLink is captured by the lambda and passed unchanged to the synchronous
                    // adapter.
                    return _syncAdapter.GetDocument(selfLink);
                }, cancellationToken).ConfigureAwait(false);

                _logger.LogDebug("Retrieved document successfully: {SelfLink}", selfLink);
                return result ?? "{}";
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("Get document cancelled: {SelfLink}", selfLink);
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get document: {SelfLink}", selfLink);
                return "{}";
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Uses an array fallback, unlike GetAllWorkspacesAsync, which falls back to an object.
        /// </summary>
        public async Task<string> GetWorkspacesForBrowseAsync(CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                _logger.LogDebug("Getting workspaces for browse asynchronously");

                var result = await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return _syncAdapter.GetWorkspacesForBrowse();
                }, cancellationToken).ConfigureAwait(false);

                _logger.LogDebug("Retrieved workspaces for browse successfully");
                return result ?? "[]";
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("Get workspaces for browse cancelled");
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get workspaces for browse");
                return "[]";
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<string> GetFolderContentsAsync(string folderUri, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            // As in GetDocumentAsync, an empty folder URI fails before any slot is taken. A
            // non-empty URI whose lookup throws still yields "[]".
            if (string.IsNullOrEmpty(folderUri))
                throw new ArgumentException("Folder URI cannot be null or empty", nameof(folderUri));

            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                _logger.LogDebug("Getting folder contents asynchronously: {FolderUri}", folderUri);

                var result = await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return _syncAdapter.GetFolderContents(folderUri);
                }, cancellationToken).ConfigureAwait(false);

                _logger.LogDebug("Retrieved folder contents successfully: {FolderUri}", folderUri);
                return result ?? "[]";
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("Get folder contents cancelled: {FolderUri}", folderUri);
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get folder contents: {FolderUri}", folderUri);
                return "[]";
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Uses an empty object fallback, for both a null result and a failure.
        /// </summary>
        public async Task<string> GetUserDataAsync(CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                _logger.LogDebug("Getting user data asynchronously");

                var result = await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return _syncAdapter.GetUserData();
                }, cancellationToken).ConfigureAwait(false);

                _logger.LogDebug("Retrieved user data successfully");
                return result ?? "{}";
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("Get user data cancelled");
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get user data");
                return "{}";
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<string> GetLastBrowsedLocationAsync(CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // This method and the three after it log nothing on start, success or
                // cancellation; only failures are logged.
                var result = await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return _syncAdapter.GetLastBrowsedLocation();
                }, cancellationToken).ConfigureAwait(false);

                // The fallback is a quoted empty string, which is a JSON string value, because the
                // result is a single location rather than a list or an object.
                return result ?? "\"\"";
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get last browsed location");
                return "\"\"";
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<string> GetSettingsModelAsync(CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var result = await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return _syncAdapter.GetSettingsModel();
                }, cancellationToken).ConfigureAwait(false);

                // Same object fallback as GetUserDataAsync, but with no debug logging.
                return result ?? "{}";
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get settings model");
                return "{}";
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<string> GetAboutDataAsync(CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var result = await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return _syncAdapter.GetAboutData();
                }, cancellationToken).ConfigureAwait(false);

                return result ?? "{}";
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get about data");
                return "{}";
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<string> GetVersionEnvironmentDataAsync(CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var result = await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return _syncAdapter.GetVersionEnvironmentData();
                }, cancellationToken).ConfigureAwait(false);

                return result ?? "{}";
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get version environment data");
                return "{}";
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<string> SearchAsync(string searchTerm, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            // An empty or null term returns the empty search shape at once, without taking a slot
            // or calling the adapter. For example, SearchAsync("") yields the same text as a
            // failed search for a real term.
            if (string.IsNullOrEmpty(searchTerm))
                return "{\"Workspaces\": [], \"Documents\": []}";

            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                _logger.LogDebug("Performing search asynchronously: {SearchTerm}", searchTerm);

                var result = await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return _syncAdapter.Search(searchTerm);
                }, cancellationToken).ConfigureAwait(false);

                _logger.LogDebug("Search completed successfully: {SearchTerm}", searchTerm);
                // A null result falls back to the same two-empty-lists shape used for an empty
                // term and for a failure.
                return result ?? "{\"Workspaces\": [], \"Documents\": []}";
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("Search cancelled: {SearchTerm}", searchTerm);
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to perform search: {SearchTerm}", searchTerm);
                return "{\"Workspaces\": [], \"Documents\": []}";
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Does not wait on the semaphore. Commands are therefore not counted against the ten slots
        /// and can run while every getter slot is taken.
        /// </summary>
        public async Task RunCommandAsync(string operation, string uri, string actionedFrom, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            // Only operation is validated; uri and actionedFrom are passed through as given,
            // including null.
            if (string.IsNullOrEmpty(operation))
                throw new ArgumentException("Operation cannot be null or empty", nameof(operation));

            try
            {
                _logger.LogDebug("Running command asynchronously: {Operation}, {Uri}, {ActionedFrom}", operation, uri, actionedFrom);

                await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    _syncAdapter.RunCommand(operation, uri, actionedFrom);
                }, cancellationToken).ConfigureAwait(false);

                _logger.LogDebug("Command completed successfully: {Operation}", operation);
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("Command cancelled: {Operation}", operation);
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to run command: {Operation}", operation);
                // Unlike the getters, a failure is logged and then rethrown, so the caller's await
                // observes the exception.
                throw;
            }
        }

        /// <summary>
        /// Also bypasses the semaphore, like RunCommandAsync.
        /// </summary>
        public async Task PageReadyAsync(CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            try
            {
                _logger.LogDebug("Page ready notification async");

                await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    _syncAdapter.PageReady();
                }, cancellationToken).ConfigureAwait(false);

                // Published only after the synchronous PageReady returns normally. If PageReady
                // throws or the token cancels first, no UIReadyEvent is sent.
                _messageHub.PublishAsync(new UIReadyEvent());

                _logger.LogDebug("Page ready notification completed");
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("Page ready notification cancelled");
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to process page ready notification");
                throw;
            }
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, with no semaphore wait and no disposal check.
        /// </summary>
        public bool IsDebug()
        {
            return _syncAdapter.IsDebug();
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(AsyncJavascriptAdaptor));
        }

        public void Dispose()
        {
            // Makes repeated calls no-ops once disposal has completed.
            if (_disposed) return;

            try
            {
                _semaphore?.Dispose();
                // Set only after the semaphore is disposed. If that dispose throws, the flag stays
                // false and a later Dispose call tries again.
                _disposed = true;
                _logger.LogDebug("AsyncJavascriptAdaptor disposed");
            }
            catch (Exception ex)
            {
                // Disposal errors are logged here rather than propagated to the caller.
                _logger.LogError(ex, "Error disposing AsyncJavascriptAdaptor");
            }
        }
    }
}
