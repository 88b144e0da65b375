/*
 * Wraps a synchronous workspace store so that each operation runs on a thread-pool task while the
 * caller awaits it. Every public method follows the same order: check for disposal, wait on a
 * single-slot semaphore, run the synchronous call inside Task.Run with one cancellation check at
 * its start, log the result, and release the semaphore in finally. Because of this, at most one
 * call into the wrapped store runs at a time. Refresh and Clear rethrow failures. The read methods
 * log a failure and return an empty sequence, 0 or false instead. Cancellation is rethrown by
 * every method. Search, modified-since, count and has-data all read the full set and filter it in
 * memory.
 */
using Velnelor.Desktop.Common.Model;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Data;

/// <summary>
/// Async wrapper for the synchronous <see cref="IWorkspacesStore"/> that provides
/// asynchronous operations with proper cancellation, timeouts, and error handling.
/// </summary>
public class AsyncWorkspacesStore : IAsyncWorkspacesStore, IDisposable
{
    private readonly IWorkspacesStore _syncStore;
    private readonly ILogger<AsyncWorkspacesStore> _logger;
    /// <summary>
    /// Single-slot gate (initial 1, max 1) that serialises every call into the wrapped store across
    /// all methods of this instance.
    /// </summary>
    private readonly SemaphoreSlim _semaphore;
    /// <summary>
    /// Marked volatile so that ThrowIfDisposed on any thread sees the value written by Dispose.
    /// </summary>
    private volatile bool _disposed;

    public AsyncWorkspacesStore(IWorkspacesStore syncStore, ILogger<AsyncWorkspacesStore> logger)
    {
        _syncStore = syncStore ?? throw new ArgumentNullException(nameof(syncStore));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _semaphore = new SemaphoreSlim(1, 1);
    }

    /// <summary>
    /// Asynchronously refreshes the workspace collection.
    /// </summary>
    public async Task RefreshAsync(IEnumerable<Workspace> workspaces, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();

        if (workspaces == null)
        {
            throw new ArgumentNullException(nameof(workspaces));
        }

        // The wait is outside the try block, so a cancelled wait throws before finally runs and
        // never releases a slot it did not take.
        await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            _logger.LogDebug("Refreshing workspaces asynchronously");

            // Run the synchronous operation on a background thread
            await Task.Run(() =>
                           {
                               // The token is checked once before the synchronous call starts;
                               // once Refresh begins, it runs to completion even if cancellation
                               // is requested.
                               cancellationToken.ThrowIfCancellationRequested();
                               _syncStore.Refresh(workspaces);
                           },
                           cancellationToken).ConfigureAwait(false);

            _logger.LogDebug("Workspaces refreshed successfully");
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("Workspace refresh cancelled");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to refresh workspaces");
            throw;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Asynchronously reads all cached workspaces.
    /// </summary>
    public async Task<IEnumerable<Workspace>> ReadAllAsync(CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();

        await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            _logger.LogDebug("Reading all workspaces asynchronously");

            var workspaces = await Task.Run(() =>
                                            {
                                                cancellationToken.ThrowIfCancellationRequested();
                                                // ToList forces the enumeration to run on the
                                                // background thread while the semaphore is still
                                                // held; a null result from the store becomes an
                                                // empty list.
                                                return _syncStore.ReadAll()?.ToList() ?? new List<Workspace>();
                                            },
                                            cancellationToken).ConfigureAwait(false);

            _logger.LogDebug("Retrieved {Count} workspaces", workspaces.Count);
            return workspaces;
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("Read all workspaces cancelled");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to read workspaces");
            // Failures are swallowed here, so an empty result can mean either an empty cache or a
            // read error; only the log tells them apart.
            return Enumerable.Empty<Workspace>();
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Asynchronously searches for workspaces by title substring.
    /// </summary>
    public async Task<IEnumerable<Workspace>> SearchByTitleAsync(string searchTerm, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();

        // A null, empty or whitespace term returns at once without taking the semaphore or reading
        // the store.
        if (string.IsNullOrWhiteSpace(searchTerm))
        {
            return Enumerable.Empty<Workspace>();
        }

        await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            _logger.LogDebug("Searching workspaces by title: {SearchTerm}", searchTerm);

            var workspaces = await Task.Run(() =>
                                            {
                                                cancellationToken.ThrowIfCancellationRequested();
                                                // Filter in memory
                                                var allWorkspaces = _syncStore.ReadAll() ?? Enumerable.Empty<Workspace>();
                                                // Both sides are lower-cased with invariant rules,
                                                // so the match ignores case: the term "Plan" matches
                                                // the title "Q3 planning". A workspace with a null
                                                // Title never matches.
                                                var searchTermLower = searchTerm.ToLowerInvariant();

                                                return allWorkspaces
                                                    .Where(w => w.Title?.ToLowerInvariant().Contains(searchTermLower) == true)
                                                    .ToList();
                                            },
                                            cancellationToken).ConfigureAwait(false);

            _logger.LogDebug("Found {Count} workspaces matching '{SearchTerm}'", workspaces.Count, searchTerm);
            return workspaces;
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("Workspace search cancelled");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to search workspaces by title: {SearchTerm}", searchTerm);
            return Enumerable.Empty<Workspace>();
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Asynchronously gets workspaces modified since a specific date.
    /// </summary>
    public async Task<IEnumerable<Workspace>> GetModifiedSinceAsync(DateTime since, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();

        await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            _logger.LogDebug("Getting workspaces modified since: {Since}", since);

            var workspaces = await Task.Run(() =>
                                            {
                                                cancellationToken.ThrowIfCancellationRequested();
                                                // Keeps only workspaces with a LastModified strictly
                                                // later than since, newest first. With since at
                                                // 10:00, a workspace modified at exactly 10:00 is
                                                // excluded and one at 10:01 is kept. Workspaces
                                                // without a date are dropped.
                                                return _syncStore.ReadAll()?
                                                                 .Where(w => w.LastModified.HasValue && w.LastModified.Value > since)
                                                                 .OrderByDescending(w => w.LastModified)
                                                                 .ToList() ?? new List<Workspace>();
                                            },
                                            cancellationToken).ConfigureAwait(false);

            _logger.LogDebug("Found {Count} workspaces modified since {Since}", workspaces.Count, since);
            return workspaces;
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("Get modified workspaces cancelled");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get workspaces modified since: {Since}", since);
            return Enumerable.Empty<Workspace>();
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Asynchronously gets the count of cached workspaces.
    /// </summary>
    public async Task<int> GetCountAsync(CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();

        await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var count = await Task.Run(() =>
                                       {
                                           cancellationToken.ThrowIfCancellationRequested();
                                           // Count enumerates the full set returned by ReadAll; a
                                           // null result counts as 0, and a failure also returns 0
                                           // below.
                                           return _syncStore.ReadAll()?.Count() ?? 0;
                                       },
                                       cancellationToken).ConfigureAwait(false);

            _logger.LogDebug("Workspace count: {Count}", count);
            return count;
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("Get workspace count cancelled");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get workspace count");
            return 0;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Asynchronously clears all cached workspaces.
    /// </summary>
    public async Task ClearAsync(CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();

        await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            _logger.LogDebug("Clearing all workspaces asynchronously");

            await Task.Run(() =>
                           {
                               cancellationToken.ThrowIfCancellationRequested();
                               // Unlike the read methods, a failure here is rethrown after
                               // logging, so callers know the clear did not happen.
                               _syncStore.Clear();
                           },
                           cancellationToken).ConfigureAwait(false);

            _logger.LogDebug("All workspaces cleared");
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("Clear workspaces cancelled");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to clear workspaces");
            throw;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Asynchronously checks if workspaces exist in the cache.
    /// </summary>
    public async Task<bool> HasDataAsync(CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();

        await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var hasData = await Task.Run(() =>
                                         {
                                             cancellationToken.ThrowIfCancellationRequested();
                                             // Any stops at the first element; a null result or a
                                             // failure both report false.
                                             return _syncStore.ReadAll()?.Any() ?? false;
                                         },
                                         cancellationToken).ConfigureAwait(false);

            _logger.LogDebug("Workspace data exists: {HasData}", hasData);
            return hasData;
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("Has workspace data check cancelled");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to check if workspace data exists");
            return false;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Called first by every public method, so a call after Dispose fails before it touches the
    /// disposed semaphore.
    /// </summary>
    private void ThrowIfDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(AsyncWorkspacesStore));
        }
    }

    /// <summary>
    /// Releases all resources used by this instance.
    /// </summary>
    public void Dispose()
    {
        // A second Dispose call returns without doing anything.
        if (_disposed)
        {
            return;
        }

        try
        {
            // The flag is set only if the semaphore disposes without throwing; an exception here
            // is logged and not rethrown.
            _semaphore?.Dispose();
            _disposed = true;
            _logger.LogDebug("AsyncWorkspacesStore disposed");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error disposing AsyncWorkspacesStore");
        }
    }
} // End Class AsyncWorkspacesStore
