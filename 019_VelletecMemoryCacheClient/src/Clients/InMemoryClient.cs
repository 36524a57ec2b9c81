using Microsoft.Extensions.Caching.Memory;

using Velletec.MemoryCache.Shared;

namespace Velletec.MemoryCache.Client.Clients;

/// <summary>
/// Stores entries in the local process only; collections are not supported and always throw.
/// </summary>
internal class InMemoryClient : IInternalClient
{
    private readonly IMemoryCache _memoryCache;

    public InMemoryClient(IMemoryCache memoryCache)
    {
        _memoryCache = memoryCache;
    }

    public void Delete(string key)
    {
        _memoryCache.Remove(key);
    }

    public ValueTask DeleteAsync(string key, CancellationToken cancellationToken = default)
    {
        _memoryCache.Remove(key);
        return new ValueTask();
    }

    public IEnumerable<CacheObject> ListCollection(string collection)
    {
        throw new NotImplementedException("Collections not supported");
    }

    public ValueTask<IEnumerable<CacheObject>> ListCollectionAsync(string collection, CancellationToken cancellationToken = default)
    {
        throw new NotImplementedException("Collections not supported");
    }

    public byte[] Get(string key)
    {
        // A missing key gives null. A value that is not a byte array makes the cast throw.
        return (byte[])_memoryCache.Get(key);
    }

    public ValueTask<byte[]> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        return new ValueTask<byte[]>((byte[])_memoryCache.Get(key));
    }

    public void Set(string key, byte[] data, long expTime)
    {
        _memoryCache.Set(key, data,
            new MemoryCacheEntryOptions
            {
                SlidingExpiration = TimeSpan.FromSeconds(expTime),
                Size = data.Length
            });
    }

    public ValueTask SetAsync(string key, byte[] data, long expTime, CancellationToken cancellationToken = default)
    {
        Set(key, data, expTime);
        return new ValueTask();
    }

    public void Dispose() { }
}
