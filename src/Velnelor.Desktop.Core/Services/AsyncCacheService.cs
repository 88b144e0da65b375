/*
 * Keeps values in a concurrent dictionary keyed by string, each wrapped in a CacheEntry with an
 * optional absolute UTC expiry. Reads go through TryGet, which treats expired entries and values
 * of the wrong type as misses, removes expired ones and counts hits and misses for
 * GetStatisticsAsync. Writes overwrite whatever the key held. Everything runs synchronously; each
 * method checks its token once and returns a completed task. ExistsAsync, GetKeysAsync and the
 * statistics check expiry themselves and leave the counters and entries untouched.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Services
{
    /// <summary>
    /// In-memory cache. An entry without an expiration lives until removed or cleared; an expired
    /// entry reads as missing and is dropped when read or by PerformMaintenanceAsync.
    /// </summary>
    public class AsyncCacheService : IAsyncCacheService
    {
        private readonly ConcurrentDictionary<string, CacheEntry> _entries = new ConcurrentDictionary<string, CacheEntry>();
        /// <summary>
        /// Changed only through Interlocked, since lookups may run on several threads at once.
        /// </summary>
        private long _hits;
        private long _misses;

        public Task<T?> GetAsync<T>(string key, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A miss returns default(T), so a stored default value and a missing key look the same
            // here; ExistsAsync tells them apart.
            return Task.FromResult(TryGet<T>(key, out var value) ? value : default);
        }

        public Task SetAsync<T>(string key, T value, TimeSpan? expiration = null, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Replaces any existing entry, including one of another type, and restarts its expiry.
            _entries[key] = new CacheEntry(value, ExpiresAt(expiration));
            return Task.CompletedTask;
        }

        public async Task<T> GetOrSetAsync<T>(string key, Func<CancellationToken, Task<T>> factory, TimeSpan? expiration = null, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Checking and storing are separate steps, so concurrent callers on the same missing
            // key may each run the factory, and the last store wins.
            if (TryGet<T>(key, out var cached))
                return cached;

            // If the factory throws, the exception reaches the caller and nothing is stored.
            var value = await factory(cancellationToken).ConfigureAwait(false);
            _entries[key] = new CacheEntry(value, ExpiresAt(expiration));
            return value;
        }

        public Task<bool> RemoveAsync(string key, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // True also when the removed entry had already expired.
            return Task.FromResult(_entries.TryRemove(key, out _));
        }

        public Task<bool> ExistsAsync(string key, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(_entries.TryGetValue(key, out var entry) && !entry.IsExpired(DateTime.UtcNow));
        }

        public Task ClearAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _entries.Clear();
            return Task.CompletedTask;
        }

        public Task<IEnumerable<string>> GetKeysAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var now = DateTime.UtcNow;
            // Copied into a list, so the caller gets a snapshot that later writes do not change.
            return Task.FromResult<IEnumerable<string>>(_entries.Where(e => !e.Value.IsExpired(now)).Select(e => e.Key).ToList());
        }

        public Task<CacheStatistics> GetStatisticsAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var now = DateTime.UtcNow;
            // A snapshot; EntryCount includes expired entries still held, which ExpiredEntryCount
            // counts again.
            var entries = _entries.Values.ToList();
            return Task.FromResult(new CacheStatistics
            {
                EntryCount = entries.Count,
                ExpiredEntryCount = entries.Count(e => e.IsExpired(now)),
                HitCount = Interlocked.Read(ref _hits),
                MissCount = Interlocked.Read(ref _misses)
            });
        }

        public Task<int> PerformMaintenanceAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var now = DateTime.UtcNow;
            var removed = 0;
            foreach (var entry in _entries.Where(e => e.Value.IsExpired(now)).ToList())
            {
                // Removes only the expired entry seen here, not one set again meanwhile.
                if (_entries.TryRemove(entry))
                    removed++;
            }
            return Task.FromResult(removed);
        }

        public async Task SetManyAsync<T>(IDictionary<string, T> items, TimeSpan? expiration = null, CancellationToken cancellationToken = default)
        {
            // Sets items one by one; cancellation between items leaves the earlier ones stored.
            foreach (var item in items)
                await SetAsync(item.Key, item.Value, expiration, cancellationToken).ConfigureAwait(false);
        }

        public Task<IDictionary<string, T?>> GetManyAsync<T>(IEnumerable<string> keys, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            IDictionary<string, T?> found = new Dictionary<string, T?>();
            foreach (var key in keys)
            {
                // Missing, expired or mistyped keys are left out of the result rather than mapped
                // to default, and each key counts as a hit or a miss.
                if (TryGet<T>(key, out var value))
                    found[key] = value;
            }
            return Task.FromResult(found);
        }

        private bool TryGet<T>(string key, out T value)
        {
            if (_entries.TryGetValue(key, out var entry))
            {
                if (entry.IsExpired(DateTime.UtcNow))
                {
                    // Removes the key only if it still holds this expired entry, so a value set
                    // again in the meantime survives.
                    _entries.TryRemove(new KeyValuePair<string, CacheEntry>(key, entry));
                }
                else if (entry.Value is T typed)
                {
                    Interlocked.Increment(ref _hits);
                    value = typed;
                    return true;
                }
                else if (entry.Value == null && default(T) == null)
                {
                    Interlocked.Increment(ref _hits);
                    value = default!;
                    return true;
                }
            }
            // Reached for a missing key, an expired entry and a value of another type; a mistyped
            // entry is kept.
            Interlocked.Increment(ref _misses);
            value = default!;
            return false;
        }

        private static DateTime? ExpiresAt(TimeSpan? expiration)
        {
            // Relative to the time of the write: 5 minutes set now expires now plus 5 minutes;
            // TimeSpan.Zero expires at once, because IsExpired uses less-or-equal.
            return expiration.HasValue ? DateTime.UtcNow.Add(expiration.Value) : null;
        }

        private sealed class CacheEntry
        {
            public CacheEntry(object? value, DateTime? expiresAtUtc)
            {
                Value = value;
                ExpiresAtUtc = expiresAtUtc;
            }

            public object? Value { get; }
            public DateTime? ExpiresAtUtc { get; }

            /// <summary>
            /// No expiry never expires; at exactly the expiry instant the entry already counts as
            /// expired.
            /// </summary>
            public bool IsExpired(DateTime nowUtc) => ExpiresAtUtc.HasValue && ExpiresAtUtc.Value <= nowUtc;
        }
    }
}
