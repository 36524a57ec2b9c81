/*
 * Wraps another configuration source and keeps two in-memory caches: the list of domains, and for
 * each domain the configuration items fetched under each root key and culture. A read first tries
 * the cache. On a miss it fetches the whole subtree under the requested key's root once, at
 * unlimited depth, stores it for the domain, and then answers the requested key and depth from
 * that stored subtree. Concurrent misses for the same domain, root key and culture wait on one
 * shared semaphore, so the first caller fetches and the rest find the cache already filled. Writes
 * with any succeeded result and the Reset methods drop cached data, so the next read fetches it
 * again.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Events;
using Velletec.MetaService.Client.Extensions;

namespace Velletec.MetaService.Client.Sources;

internal class CachedConfigurationSource : ConfigurationSourceDecorator
{
    /// <summary>
    /// Domains keyed by id under DomainIdComparer; an empty dictionary is what makes
    /// GetOrAddDomainsToCacheAsync go to the wrapped source.
    /// </summary>
    private readonly ConcurrentDictionary<string, IConfigurationDomain> _domainsCache;
    private readonly ConcurrentDictionary<string, ConcurrentConfigurationItemsCache> _domainsItemsCache;
    /// <summary>
    /// One semaphore per "domainId|rootKey|cultureName" string, created on first miss and never
    /// removed; keyed ordinally, so the domain id part is matched exactly rather than through
    /// DomainIdComparer.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _populateLocks;
    private readonly ICacheEvents _events;

    /// <summary>
    /// How long TryGetConfigurationDomainAsync waits before reporting a domain that is still
    /// missing after a refresh.
    /// </summary>
    private readonly TimeSpan _cacheMissThrottleDelay;

    public CachedConfigurationSource(IConfigurationSource configurationSource, ICacheEvents events, TimeSpan cacheMissThrottleDelay)
        : base(configurationSource)
    {
        _events = events ?? throw new ArgumentNullException(nameof(events));
        _cacheMissThrottleDelay = cacheMissThrottleDelay;
        _domainsCache = new ConcurrentDictionary<string, IConfigurationDomain>(DomainIdComparer);
        _domainsItemsCache = new ConcurrentDictionary<string, ConcurrentConfigurationItemsCache>(DomainIdComparer);
        _populateLocks = new ConcurrentDictionary<string, SemaphoreSlim>(StringComparer.Ordinal);
    }

    public override async Task<IConfigurationDomains> GetAllConfigurationDomainsAsync()
    {
        var builder = await GetOrAddDomainsToCacheAsync().ConfigureAwait(false);
        return builder.Build();
    }

    /// <summary>
    /// Unknown non-system ids throw InvalidConfigurationDomainException during domain resolution; a
    /// known domain with nothing cached for this key and depth yields ConfigurationItems.Empty.
    /// </summary>
    public override async Task<IConfigurationItems> GetConfigurationItemsAsync(string domainId, string key, CultureInfo culture, int depth)
    {
        var builder = await GetOrAddDomainsItemsToCacheAsync(domainId, key, depth, culture).ConfigureAwait(false);

        return builder.TryGetValue(domainId, out var itemsBuilder)
            ? itemsBuilder.Build()
            : ConfigurationItems.Empty;
    }

    public override async Task<IDomainsConfigurationItems> GetDomainsConfigurationItemsAsync(IConfigurationDomains domains, string key, CultureInfo culture, int depth)
    {
        var builder = await GetOrAddDomainsItemsToCacheAsync(domains, key, depth, culture).ConfigureAwait(false);

        return builder.Build();
    }

    public override async Task<(bool Succeeded, IConfigurationDomain? Domain)> TryGetConfigurationDomainAsync(string domainId)
    {
        var builder = await GetOrAddDomainsToCacheAsync().ConfigureAwait(false);

        bool success = builder.TryGetValue(domainId, out var domain);

        // Clear the domains cache and re-query directly underlying source if the domain was not found.
        // It is possible that the domain has been added after the cache has been populated.
        if (!success)
        {
            // Emptying the cache makes the following GetOrAddDomainsToCacheAsync see no entries
            // and refetch from the wrapped source.
            _domainsCache.Clear();
            
            builder = await GetOrAddDomainsToCacheAsync().ConfigureAwait(false);

            success = builder.TryGetValue(domainId, out domain);

            // Throttle the underlying source lookups if the domain is missing.
            if(!success)
            {
                await Task.Delay(_cacheMissThrottleDelay).ConfigureAwait(false);
            }
        }

        return (success, domain);
    }

    /// <summary>
    /// A single succeeded key or item result is enough to drop this domain's items cache; if every
    /// result failed, the cache is left untouched.
    /// </summary>
    public override async Task<(bool Succeeded, IConfigurationWriteResult? WriteResult)> TryWriteConfigurationAsync(string domainId, IEnumerable<IModifiedConfigurationKey> modifiedKeys, IEnumerable<IModifiedConfigurationItem> modifiedItems)
    {
        var (success, configurationWriteResult) = await base.TryWriteConfigurationAsync(domainId, modifiedKeys, modifiedItems).ConfigureAwait(false);

        if (configurationWriteResult.ModifiedKeyResults.GetSucceededCount() > 0 || configurationWriteResult.ModifiedItemResults.GetSucceededCount() > 0)
        {
            Reset(domainId);
        }

        return (success, configurationWriteResult);
    }

    /// <summary>
    /// The wrapped source is reset first, then both caches are cleared; the semaphores in
    /// _populateLocks are kept.
    /// </summary>
    public override void Reset()
    {
        base.Reset();

        _domainsCache.Clear();
        _domainsItemsCache.Clear();
    }

    /// <summary>
    /// Only that domain's items are dropped; the domain list stays cached.
    /// </summary>
    public override void Reset(string domainId)
    {
        base.Reset(domainId);

        _domainsItemsCache.TryRemove(domainId, out _);
    }

    /// <summary>
    /// If the cache holds at least one domain it is used as is; otherwise the wrapped source is
    /// queried, and an empty answer leaves the cache empty so every later call queries again.
    /// </summary>
    private async Task<ConfigurationDomains.Builder> GetOrAddDomainsToCacheAsync()
    {
        var builder = new ConfigurationDomains.Builder(_domainsCache);

        return builder.Any()
            ? builder
            : builder.AddRange(await PopulateDomainsCacheAsync().ConfigureAwait(false));
    }

    private async Task<IConfigurationDomains> PopulateDomainsCacheAsync()
    {
        // The handle from the events object is disposed when the method exits, including when the
        // fetch throws.
        await using var __ = _events.PopulateDomainsCacheInTimeAsync().ConfigureAwait(false);

        var domains = await base.GetAllConfigurationDomainsAsync().ConfigureAwait(false);

        // Update the cache
        foreach (var domainId in domains.Keys)
        {
            _domainsCache[domainId] = domains[domainId];
        }

        foreach (var domainId in _domainsCache.Keys.Except(domains.Keys, DomainIdComparer))
        {
            _domainsCache.TryRemove(domainId, out _);
        }

        return domains;
    }

    /// <summary>
    /// Domains are handled one after another, the System domain always included, so n uncached
    /// domains cost n sequential fetches. Each miss is checked again after taking the gate, because
    /// another caller may have filled the cache while this one waited; the continue inside try
    /// still runs the finally that releases the gate.
    /// </summary>
    private async Task<DomainsConfigurationItems.Builder> GetOrAddDomainsItemsToCacheAsync(IConfigurationDomains domains, string key, int depth, CultureInfo culture)
    {
        string rootKey = GetRootKey(key);

        var builder = new DomainsConfigurationItems.Builder();

        foreach (var domain in domains.BuildUpon().Add(ConfigurationDomain.System).Values)
        {
            if (TryGetCachedItems(domain.DomainId, key, depth, rootKey, culture, out var cachedItems))
            {
                builder.Add(domain.DomainId, cachedItems);
                continue;
            }

            // E.g. domain "Sales", root "App" and culture en-US give "Sales|App|en-US"; the
            // invariant culture has an empty name, giving "Sales|App|".
            var lockKey = $"{domain.DomainId}|{rootKey}|{culture.Name}";
            var gate = _populateLocks.GetOrAdd(lockKey, _ => new SemaphoreSlim(1, 1));

            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                if (TryGetCachedItems(domain.DomainId, key, depth, rootKey, culture, out cachedItems))
                {
                    builder.Add(domain.DomainId, cachedItems);
                    continue;
                }

                await FetchAndCacheDomainAsync(domain, rootKey, culture).ConfigureAwait(false);

                // If the fetched subtree still cannot answer key at depth, the domain is left out
                // of the result rather than failing the call.
                if (TryGetItemsCache(domain.DomainId, key, depth, culture, out var freshItems))
                {
                    builder.Add(domain.DomainId, freshItems);
                }
            }
            finally
            {
                gate.Release();
            }
        }

        return builder.Keep(domains);
    }

    /// <summary>
    /// Fetches everything under rootKey for a single domain at unlimited depth. When the source
    /// returns nothing for the domain, a single Undefined item at rootKey is stored, so the domain
    /// still gets a cache entry for this root and culture.
    /// </summary>
    private async Task FetchAndCacheDomainAsync(IConfigurationDomain domain, string rootKey, CultureInfo culture)
    {
        var domainsToFetch = new ConfigurationDomains.Builder().Add(domain).Build();

        await using var __ = _events.PopulateDomainsItemsCacheInTimeAsync(domainsToFetch, rootKey, culture)
            .ConfigureAwait(false);

        var domainItems = await base.GetDomainsConfigurationItemsAsync(domainsToFetch, rootKey, culture, int.MaxValue).ConfigureAwait(false);

        var configurationRoot = domainItems.TryGetValue(domain.DomainId, out var configurationItems) && configurationItems.Any()
            ? configurationItems
            : CreateEmptyConfigurationRoot(rootKey);

        // A domain seen for the first time gets a new cache object; otherwise AddOrUpdateItems is
        // called for this culture on the existing object.
        _domainsItemsCache.AddOrUpdate(
            domain.DomainId,
            CreateItemsCache(culture, configurationRoot),
            UpdateItemsCache(culture, configurationRoot));
    }

    private static IConfigurationItems CreateEmptyConfigurationRoot(string rootKey)
    {
        return new ConfigurationItems.Builder
        {
            new ConfigurationItem(rootKey, ConfigurationValueType.Undefined)
        }.Build();
    }

    /// <summary>
    /// Returns true only when the domain's cache can answer key at depth for culture; on false,
    /// items is null.
    /// </summary>
    private bool TryGetCachedItems(string domainId, string key, int depth, string rootKey, CultureInfo culture, out IConfigurationItems items)
    {
        if (TryGetItemsCache(domainId, key, depth, culture, out items))
        {
            return true;
        }

        if (_domainsItemsCache.TryGetValue(domainId, out var cache)
            && cache.TryGetItems(rootKey, int.MaxValue, culture, out _))
        {
            return TryGetItemsCache(domainId, key, depth, culture, out items);
        }

        items = null;

        return false;
    }

    /// <summary>
    /// System ids skip domain resolution. Any other unknown id costs a domain refresh and the
    /// throttle delay before the exception is thrown.
    /// </summary>
    private async Task<DomainsConfigurationItems.Builder> GetOrAddDomainsItemsToCacheAsync(string domainId, string key, int depth, CultureInfo culture)
    {
        IConfigurationDomain domain;

        if (ConfigurationDomain.IsSystem(domainId))
        {
            domain = ConfigurationDomain.System;
        }
        else
        {
            (bool success, domain) = await TryGetConfigurationDomainAsync(domainId).ConfigureAwait(false);

            if (!success)
            {
                throw new InvalidConfigurationDomainException(domainId);
            }
        }

        var domains = new ConfigurationDomains.Builder().Add(domain).Build();

        return await GetOrAddDomainsItemsToCacheAsync(domains, key, depth, culture).ConfigureAwait(false);
    }

    private static Func<string, ConcurrentConfigurationItemsCache> CreateItemsCache(CultureInfo culture, IConfigurationItems domainItems)
    {
        return _ =>
        {
            var itemsCache = new ConcurrentConfigurationItemsCache();
            itemsCache.AddOrUpdateItems(culture, domainItems);
            return itemsCache;
        };
    }

    private static Func<string, ConcurrentConfigurationItemsCache, ConcurrentConfigurationItemsCache> UpdateItemsCache(CultureInfo culture, IConfigurationItems domainItems)
    {
        return (_, itemsCache) =>
        {
            itemsCache.AddOrUpdateItems(culture, domainItems);
            return itemsCache;
        };
    }

    /// <summary>
    /// items stays null when the domain has no cache entry yet.
    /// </summary>
    private bool TryGetItemsCache(string domainId, string key, int depth, CultureInfo culture, out IConfigurationItems items)
    {
        items = null;

        return _domainsItemsCache.TryGetValue(domainId, out var itemsCache)
               && itemsCache.TryGetItems(key, depth, culture, out items);
    }

    private static string GetRootKey(string key)
    {
        return (string)key.AsMetaKey().RootKey;
    }
    
    /// <summary>
    /// Shared by both domain-keyed dictionaries and by the stale-id removal in
    /// PopulateDomainsCacheAsync, so all three agree on which ids are equal.
    /// </summary>
    private static readonly IEqualityComparer<string> DomainIdComparer = Abstractions.DomainId.IdComparer;
}
