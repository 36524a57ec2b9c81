/*
 * Each forwarder names DistributedCacheExtensions in full, so the call reaches the library method
 * and cannot bind back to the same-named extension here. The library does the UTF-8 conversion for
 * the string forms, and the overloads without options pass empty entry options. The two typed
 * helpers at the end do the same for the interface's generic Set and SetAsync.
 */
using Microsoft.Extensions.Caching.Distributed;

namespace Velletec.MemoryCache.Client;

/// <summary>
/// Forwards the standard IDistributedCache helpers so they can be found on IVelletecCache directly.
/// </summary>
public static class VelletecCacheExtensions
{
    /// <inheritdoc />
    public static string? GetString(this IVelletecCache cache, string key) => Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetString(cache, key);

    /// <inheritdoc />
    public static Task<string?> GetStringAsync(this IVelletecCache cache, string key, CancellationToken token = default) => Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetStringAsync(cache, key, token);

    /// <inheritdoc />
    public static void Set(this IVelletecCache cache, string key, byte[] value) => Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.Set(cache, key, value);

    /// <inheritdoc />
    public static Task SetAsync(this IVelletecCache cache, string key, byte[] value, CancellationToken token = default) => Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetAsync(cache, key, value,token);

    /// <inheritdoc />
    public static void SetString(this IVelletecCache cache, string key, string value) => Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetString(cache, key, value);

    /// <inheritdoc />
    public static void SetString(this IVelletecCache cache, string key, string value, DistributedCacheEntryOptions options) => Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetString(cache, key, value, options);

    /// <inheritdoc />
    public static Task SetStringAsync(this IVelletecCache cache, string key, string value, CancellationToken token = default) => Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetStringAsync(cache, key, value,token);

    /// <inheritdoc />
    public static Task SetStringAsync(this IVelletecCache cache, string key, string value, DistributedCacheEntryOptions options, CancellationToken token = default) => Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetStringAsync(cache, key, value, options, token);

    /// <summary>
    /// Empty options set no expiry, so when the cache is a VelletecCacheClient, GetExpirySeconds
    /// falls back to 3600 seconds.
    /// </summary>
    public static void Set<T>(this IVelletecCache cache, string key, T value) => cache.Set(key, value, new DistributedCacheEntryOptions());
    public static Task SetAsync<T>(this IVelletecCache cache, string key, T value, CancellationToken token = default) => cache.SetAsync(key, value, new DistributedCacheEntryOptions(), token);
}
