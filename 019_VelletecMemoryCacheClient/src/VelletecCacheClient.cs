using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Velletec.MemoryCache.Client.Clients;
using Velletec.MemoryCache.Shared;
using Velletec.Security.Cryptography;
using System.Text;

namespace Velletec.MemoryCache.Client;

/// <summary>
/// Cache client that routes each key to a leased connection and, on any failure, retries with
/// another one until the connection manager has none left; a cancelled asynchronous call stops.
/// </summary>
internal class VelletecCacheClient : IVelletecCache, IDisposable
{
    private readonly ConnectionManager _connectionManager;
    public VelletecCacheClient(IOptions<VelletecCacheOptions> options, IEnvironmentInfo environmentInfo, ILoggerFactory? loggerFactory = null)
    {
        if (options?.Value is null)
        {
            throw new ArgumentNullException(nameof(options));
        }
        _connectionManager = new ConnectionManager(options, environmentInfo, loggerFactory);
    }

    public void Dispose() 
    {
        _connectionManager.Dispose();
    }

    public byte[]? Get(string key)
    {
        // Collects the pools that already failed for this call so the next lease can differ; the
        // list grows across retries.
        var failedPools = new List<string>();
        // The loop only ends by returning a value or by GetClientAsync throwing when no connection
        // is left, so every exception from the operation is swallowed.
        while (true)
        {
            // Blocks on the async lease so the synchronous API can share one lookup path.
            using var client = GetClientAsync(key, failedPools).GetAwaiter().GetResult();
            try
            {
                return client.Get(key);
            }
            catch
            {
                // trying next host
            }
        }
    }
    /// <summary>
    /// Values are stored as UTF-8 JSON; a missing key gives default(T), not an exception.
    /// </summary>
    public T? Get<T>(string key)
    {
        var data = Get(key);
        if (data is null)
            return default;
        return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
    }

    public async Task<byte[]?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        var failedPools = new List<string>();
        while (true)
        {
            using var client = await GetClientAsync(key, failedPools);
            try
            {
                return await client.GetAsync(key, cancellationToken).ConfigureAwait(false);
            }
            catch when (!cancellationToken.IsCancellationRequested)
            {
                continue;
            }
        }
    }

    public async Task<T?> GetAsync<T>(string key, CancellationToken cancellationToken = default)
    {
        var data = await GetAsync(key, cancellationToken).ConfigureAwait(false);
        if (data is null)
            return default;
        return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
    }

    /// <summary>
    /// A refresh is a plain read and discards the value, so any expiry renewal depends on the
    /// server.
    /// </summary>
    public void Refresh(string key)
    {
        Get(key);
    }

    public async Task RefreshAsync(string key, CancellationToken token = default)
    {
        await GetAsync(key, token).ConfigureAwait(false);
    }

    public void Remove(string key)
    {
        var failedPools = new List<string>();
        while (true)
        {
            using var client = GetClientAsync(key, failedPools).GetAwaiter().GetResult();
            try
            {
                client.Delete(key);
                break;
            }
            catch
            {
                continue;
            }
        }
    }

    public async Task RemoveAsync(string key, CancellationToken cancellationToken = default)
    {
        var failedPools = new List<string>();
        while (true)
        {
            using var client = await GetClientAsync(key, failedPools);
            try
            {
                await client.DeleteAsync(key, cancellationToken).ConfigureAwait(false);
                break;
            }
            catch when (!cancellationToken.IsCancellationRequested)
            {
                continue;
            }
        }
    }

    public void Set(string key, byte[] value, DistributedCacheEntryOptions options)
    {
        var failedPools = new List<string>();
        while (true)
        {
            using var client = GetClientAsync(key, failedPools).GetAwaiter().GetResult();
            try
            {
                client.Set(key, value, GetExpirySeconds(options));
                break;
            }
            catch
            {
                continue;
            }
        }
    }

    /// <summary>
    /// The expiry sent with a Set or SetAsync, in the server's exptime form.
    /// </summary>
    private static long GetExpirySeconds(DistributedCacheEntryOptions options)
    {
        // Entries with no absolute expiry default to one hour; sliding expiration is not
        // used.
        var seconds = 3600L;
        if (options.AbsoluteExpirationRelativeToNow.HasValue)
        {
            // Fractional seconds are rounded up, so 0.5 s becomes 1 s rather than 0 (never).
            // Over 30 days the server reads the number as a Unix time, so that is sent.
            seconds = (long)Math.Ceiling(options.AbsoluteExpirationRelativeToNow!.Value.TotalSeconds);
            if (seconds > InMemoryClient.MaxRelativeExpTime)
                seconds += DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
        else if (options.AbsoluteExpiration.HasValue)
        {
            // An absolute expiry is sent as Unix seconds instead of a relative number of
            // seconds.
            seconds = options.AbsoluteExpiration!.Value.ToUnixTimeSeconds();
        }

        return seconds;
    }

    public void Set<T>(string key, T value, DistributedCacheEntryOptions options)
    {
        var json = JsonConvert.SerializeObject(value);
        Set(key, Encoding.UTF8.GetBytes(json), options);
    }

    public async Task SetAsync(string key, byte[] value, DistributedCacheEntryOptions options, CancellationToken cancellationToken = default)
    {
        var failedPools = new List<string>();
        while (true)
        {
            using var client = await GetClientAsync(key, failedPools);
            try
            {
                await client.SetAsync(key, value, GetExpirySeconds(options), cancellationToken).ConfigureAwait(false);
                break;
            }
            catch when (!cancellationToken.IsCancellationRequested)
            {
                continue;
            }
        }
    }

    public async Task SetAsync<T>(string key, T value, DistributedCacheEntryOptions options, CancellationToken token = default)
    {
        var json = JsonConvert.SerializeObject(value);
        await SetAsync(key, Encoding.UTF8.GetBytes(json), options, token).ConfigureAwait(false);
    }

    /// <summary>
    /// A listing does not depend on a key, so a random five-character key just picks some
    /// connection.
    /// </summary>
    public async Task<IEnumerable<CacheObject>> ListCollectionAsync(string collection, CancellationToken token = default)
    {
        var failedPools = new List<string>();
        while (true)
        {
            using var client = await GetClientAsync(RandomStringGenerator.Generate(5), failedPools);
            try
            {
                return await client.ListCollectionAsync(collection, token).ConfigureAwait(false);
            }
            catch (NotImplementedException)
            {
                // The in-memory client has no collections; another try would get the same client.
                throw;
            }
            catch when (!token.IsCancellationRequested)
            {
                continue;
            }
        }
    }
    /// <summary>
    /// Get the connection for processing.
    /// </summary>
    private async ValueTask<IInternalClient> GetClientAsync(string key, List<string> failedPools)
    {
        // A null lease means every candidate pool has failed; the message lists those pools.
        return (await _connectionManager.LeaseConnectionForKeyAsync(key, failedPools)) ??
                        throw new ApplicationException("No connection after failing on <" + string.Join(", ", failedPools) + ">");
    }
}
