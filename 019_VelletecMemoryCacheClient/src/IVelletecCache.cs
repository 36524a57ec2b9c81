using Microsoft.Extensions.Caching.Distributed;
using Velletec.MemoryCache.Shared;

namespace Velletec.MemoryCache.Client {
    /// <summary>
    /// Extends the standard distributed cache contract with typed reads and writes and collection
    /// listing.
    /// </summary>
    public interface IVelletecCache : IDistributedCache {
        /// <summary>
        /// Synchronously gets a value from the distributed cache by its key and returns it as an object of the specified type.
        /// </summary>
        /// <typeparam name="T">The type to which the value is cast.</typeparam>
        /// <param name="key">The key of the cache item to retrieve.</param>
        /// <returns>The cache item value cast to the specified type. Returns the default value of the type if the key is not found.</returns>
        T? Get<T>(string key);

        /// <summary>
        /// Asynchronously gets a value from the distributed cache by its key and returns it as an object of the specified type.
        /// </summary>
        /// <typeparam name="T">The type to which the value is cast.</typeparam>
        /// <param name="key">The key of the cache item to retrieve.</param>
        /// <param name="token">An optional cancellation token that can be used to cancel the asynchronous operation.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        Task<T?> GetAsync<T>(string key, CancellationToken token = default);

        /// <summary>
        /// Synchronously sets a value in the distributed cache with the specified key and options.
        /// </summary>
        /// <typeparam name="T">The type of the object to cache.</typeparam>
        /// <param name="key">The key of the cache item to set.</param>
        /// <param name="value">The value to set in the cache.</param>
        /// <param name="options">The cache entry options.</param>
        void Set<T>(string key, T value, DistributedCacheEntryOptions options);

        /// <summary>
        /// Asynchronously sets a value in the distributed cache with the specified key and options.
        /// </summary>
        /// <typeparam name="T">The type of the object to cache.</typeparam>
        /// <param name="key">The key of the cache item to set.</param>
        /// <param name="value">The value to set in the cache.</param>
        /// <param name="options">The cache entry options.</param>
        /// <param name="token">An optional cancellation token that can be used to cancel the asynchronous operation.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        Task SetAsync<T>(string key, T value, DistributedCacheEntryOptions options, CancellationToken token = default);

        /// <summary>
        /// Asynchronously lists all cache items within a specified collection.
        /// </summary>
        /// <param name="collection">The name of the collection to list.</param>
        /// <param name="token">An optional cancellation token that can be used to cancel the asynchronous operation.</param>
        /// <returns>
        /// A task that represents the asynchronous operation. The task result contains a collection of 
        /// cache items within the specified collection.
        /// </returns>
        Task<IEnumerable<CacheObject>> ListCollectionAsync(string collection, CancellationToken token = default);
    }
}
