using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Services
{
    /// <summary>
    /// Interface for async caching operations
    /// </summary>
    public interface IAsyncCacheService
    {
        /// <summary>
        /// Gets a cached value asynchronously
        /// </summary>
        /// <typeparam name="T">Type of cached value</typeparam>
        /// <param name="key">Cache key</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Cached value or default if not found</returns>
        Task<T?> GetAsync<T>(string key, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sets a value in cache asynchronously
        /// </summary>
        /// <typeparam name="T">Type of value to cache</typeparam>
        /// <param name="key">Cache key</param>
        /// <param name="value">Value to cache</param>
        /// <param name="expiration">Optional expiration time</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task SetAsync<T>(string key, T value, TimeSpan? expiration = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a cached value or creates it using the provided factory
        /// </summary>
        /// <typeparam name="T">Type of cached value</typeparam>
        /// <param name="key">Cache key</param>
        /// <param name="factory">Factory function to create value</param>
        /// <param name="expiration">Optional expiration time</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Cached or created value</returns>
        Task<T> GetOrSetAsync<T>(string key, Func<CancellationToken, Task<T>> factory, TimeSpan? expiration = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Removes a value from cache
        /// </summary>
        /// <param name="key">Cache key</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if value was removed, false if key didn't exist</returns>
        Task<bool> RemoveAsync(string key, CancellationToken cancellationToken = default);

        /// <summary>
        /// Checks if a key exists in cache
        /// </summary>
        /// <param name="key">Cache key</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if key exists</returns>
        Task<bool> ExistsAsync(string key, CancellationToken cancellationToken = default);

        /// <summary>
        /// Clears all cached values
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task ClearAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all cache keys
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of cache keys</returns>
        Task<IEnumerable<string>> GetKeysAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets cache statistics
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Cache statistics</returns>
        Task<CacheStatistics> GetStatisticsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Removes expired entries from cache
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Number of entries removed</returns>
        Task<int> PerformMaintenanceAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Sets multiple cache entries
        /// </summary>
        /// <typeparam name="T">Type of values</typeparam>
        /// <param name="items">Key-value pairs to cache</param>
        /// <param name="expiration">Optional expiration time</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task SetManyAsync<T>(IDictionary<string, T> items, TimeSpan? expiration = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets multiple cache entries
        /// </summary>
        /// <typeparam name="T">Type of values</typeparam>
        /// <param name="keys">Cache keys to retrieve</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Dictionary of found values</returns>
        Task<IDictionary<string, T?>> GetManyAsync<T>(IEnumerable<string> keys, CancellationToken cancellationToken = default);
    }
}
