/*
 * Declares a disposable byte-level client for get, set with an expiry value, delete and collection
 * listing, each in a blocking form and a ValueTask form with an optional cancellation token.
 */
using Velletec.MemoryCache.Shared;

namespace Velletec.MemoryCache.Client.Clients {
    internal interface IInternalClient : IDisposable {
        byte[]? Get(string key);
        ValueTask<byte[]?> GetAsync(string key, CancellationToken cancellationToken = default);

        void Set(string key, byte[] data, long expTime);
        ValueTask SetAsync(string key, byte[] data, long expTime, CancellationToken cancellationToken = default);

        void Delete(string key);
        ValueTask DeleteAsync(string key, CancellationToken cancellationToken = default);

        IEnumerable<CacheObject> ListCollection(string collection);
        /// <summary>
        /// Unlike ListCollection, the async result type allows null.
        /// </summary>
        ValueTask<IEnumerable<CacheObject>?> ListCollectionAsync(string collection, CancellationToken cancellationToken = default);
    }
}
