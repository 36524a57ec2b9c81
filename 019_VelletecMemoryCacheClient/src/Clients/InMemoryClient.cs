using Microsoft.Extensions.Caching.Memory;

using Velletec.MemoryCache.Shared;

namespace Velletec.MemoryCache.Client.Clients;

/// <summary>
/// Stores entries in the local process only; collections are not supported and always throw.
/// </summary>
internal class InMemoryClient : IInternalClient
{
    /// <summary>
    /// An exptime above this many seconds (30 days) is a Unix time, as on the cache server.
    /// </summary>
    internal const long MaxRelativeExpTime = 30 * 24 * 3600;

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
        // expTime is read as the cache server reads it: up to 30 days it is a number of seconds
        // from now, above that a Unix time; 0 means no expiry.
        var entryOptions = new MemoryCacheEntryOptions { Size = data.Length };
        if (expTime > MaxRelativeExpTime)
            entryOptions.AbsoluteExpiration = DateTimeOffset.FromUnixTimeSeconds(expTime);
        else if (expTime > 0)
            entryOptions.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(expTime);
        _memoryCache.Set(key, data, entryOptions);
    }

    public ValueTask SetAsync(string key, byte[] data, long expTime, CancellationToken cancellationToken = default)
    {
        Set(key, data, expTime);
        return new ValueTask();
    }

    public void Dispose() { }
}
