/*
 * Presents two read sources as one, with the primary overriding the secondary. Domain and item
 * maps start from the secondary's result, and the primary's entries are then written over them key
 * by key. A domain lookup asks the primary first and falls back to the secondary. Writes go to
 * each source that is writable; when both are, their per-entry results are merged by position and
 * overall success is recomputed. Reset calls are forwarded to whichever sources support resetting.
 */
using System.Collections.Generic;
using System.Globalization;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Extensions;

namespace Velletec.MetaService.Client.Sources;

internal class CombineConfigurationSource : IConfigurationSource
{
    private readonly IReadOnlyConfigurationSource _primarySource;
    private readonly IReadOnlyConfigurationSource _secondarySource;

    public CombineConfigurationSource(IReadOnlyConfigurationSource primarySource, IReadOnlyConfigurationSource secondarySource)
    {
        _primarySource = primarySource ?? throw new ArgumentNullException(nameof(primarySource));
        _secondarySource = secondarySource ?? throw new ArgumentNullException(nameof(secondarySource));

        // Construction fails unless at least one source is writable.
        if (_primarySource is not IConfigurationSource && _secondarySource is not IConfigurationSource)
        {
            throw new ArgumentException($"At least one of primary configuration source or secondary configuration source must be writable (of type {typeof(IConfigurationSource).FullName}).");
        }
    }

    /// <summary>
    /// Example: secondary {A:a2, B:b2} and primary {B:b1, C:c1} combine to {A:a2, B:b1, C:c1}.
    /// </summary>
    public async Task<IConfigurationDomains> GetAllConfigurationDomainsAsync()
    {
        var primaryDomains = await _primarySource.GetAllConfigurationDomainsAsync().ConfigureAwait(false);

        var builder = (await _secondarySource.GetAllConfigurationDomainsAsync().ConfigureAwait(false)).BuildUpon();

        foreach (string domainId in primaryDomains.Keys)
        {
            builder[domainId] = primaryDomains[domainId];
        }

        return builder.Build();
    }

    /// <summary>
    /// Same override rule at item level: the result holds the union of keys, and the primary's
    /// value wins on shared keys.
    /// </summary>
    public async Task<IConfigurationItems> GetConfigurationItemsAsync(string domainId, string key, CultureInfo culture, int depth)
    {
        var primaryItems = await _primarySource.GetConfigurationItemsAsync(domainId, key, culture, depth).ConfigureAwait(false);

        var builder = (await _secondarySource.GetConfigurationItemsAsync(domainId, key, culture, depth).ConfigureAwait(false)).BuildUpon();

        foreach (string itemKey in primaryItems.Keys)
        {
            builder[itemKey] = primaryItems[itemKey];
        }

        return builder.Build();
    }

    public async Task<IDomainsConfigurationItems> GetDomainsConfigurationItemsAsync(IConfigurationDomains domains, string key, CultureInfo culture, int depth)
    {
        var primaryDomainsItems = await _primarySource.GetDomainsConfigurationItemsAsync(domains, key, culture, depth).ConfigureAwait(false);
        var secondaryDomainsItems = await _secondarySource.GetDomainsConfigurationItemsAsync(domains, key, culture, depth).ConfigureAwait(false);

        return Combine(primaryDomainsItems, secondaryDomainsItems);
    }

    public async Task<(bool Succeeded, IConfigurationDomain? Domain)> TryGetConfigurationDomainAsync(string domainId)
    {
        // A succeeded primary answer is returned as is; otherwise the secondary's result,
        // successful or not, is returned.
        var result = await _primarySource.TryGetConfigurationDomainAsync(domainId).ConfigureAwait(false);

        if (result.Succeeded)
        {
            return result;
        }

        return await _secondarySource.TryGetConfigurationDomainAsync(domainId).ConfigureAwait(false);
    }

    public async Task<(bool Succeeded, IConfigurationWriteResult? WriteResult)> TryWriteConfigurationAsync(string domainId, IEnumerable<IModifiedConfigurationKey> modifiedKeys, IEnumerable<IModifiedConfigurationItem> modifiedItems)
    {
        // Materialized once so that both writes see the same entries; null arguments become empty
        // sequences.
        var keys = modifiedKeys?.ToList() ?? Enumerable.Empty<IModifiedConfigurationKey>();
        var items = modifiedItems?.ToList() ?? Enumerable.Empty<IModifiedConfigurationItem>();

        var primaryWritableSource = _primarySource as IConfigurationSource;
        var secondaryWritableSource = _secondarySource as IConfigurationSource;

        if(primaryWritableSource is not null && secondaryWritableSource is not null)
        {
            // Runs primary then secondary; their Succeeded flags are ignored and success is
            // derived from the merged results instead.
            var (_, primaryResults) = await primaryWritableSource.TryWriteConfigurationAsync(domainId, keys, items).ConfigureAwait(false);
            var (_, secondaryResults) = await secondaryWritableSource.TryWriteConfigurationAsync(domainId, keys, items).ConfigureAwait(false);

            var modifiedKeyResults = Combine(primaryResults.ModifiedKeyResults.ToList(), secondaryResults.ModifiedKeyResults.ToList(),
                (result, message) => result.BuildUpon().Message(message).Build());

            var modifiedItemResults = Combine(primaryResults.ModifiedItemResults.ToList(), secondaryResults.ModifiedItemResults.ToList(),
                (result, message) => result.BuildUpon().Message(message).Build());

            // True only when no merged key or item result has failed.
            bool success = modifiedKeyResults.GetFailedCount() + modifiedItemResults.GetFailedCount() == 0;

            return (success, new ConfigurationWriteResult(modifiedKeyResults, modifiedItemResults));
        }
        else if (primaryWritableSource is not null)
        {
            return await primaryWritableSource.TryWriteConfigurationAsync(domainId, keys, items).ConfigureAwait(false);
        }
        else if (secondaryWritableSource is not null)
        {
            return await secondaryWritableSource.TryWriteConfigurationAsync(domainId, keys, items).ConfigureAwait(false);
        }

        // Every key and item is reported as failed.
        return (false, new ConfigurationWriteResult(keys.Select(o => o.ToFailedResult()), items.Select(o => o.ToFailedResult())));
    }

    /// <summary>
    /// Sources that do not implement IResettable are skipped.
    /// </summary>
    public virtual void Reset()
    {
        (_primarySource as IResettable)?.Reset();
        (_secondarySource as IResettable)?.Reset();
    }

    public virtual void Reset(string domainId)
    {
        (_primarySource as IResettable)?.Reset(domainId);
        (_secondarySource as IResettable)?.Reset(domainId);
    }

    /// <summary>
    /// Null results count as empty. A domain present in both keeps the secondary's items, with the
    /// primary's written over them item by item; a domain only in the primary is copied whole.
    /// </summary>
    private static IDomainsConfigurationItems Combine(IDomainsConfigurationItems primaryDomainsItems, IDomainsConfigurationItems secondaryDomainsItems)
    {
        primaryDomainsItems ??= DomainsConfigurationItems.Empty;
        secondaryDomainsItems ??= DomainsConfigurationItems.Empty;

        var builder = secondaryDomainsItems.BuildUpon();

        foreach (string domainId in primaryDomainsItems.Keys)
        {
            if (builder.ContainsKey(domainId))
            {
                var primaryItems = primaryDomainsItems[domainId];

                foreach (string itemKey in primaryItems.Keys)
                {
                    builder[domainId][itemKey] = primaryItems[itemKey];
                }
                continue;
            }

            builder[domainId] = primaryDomainsItems[domainId].BuildUpon();
        }

        return builder.Build();
    }

    /// <summary>
    /// Merges by index and returns a result array as long as the longer list. The primary entry is
    /// kept unless it is missing, or it is Unknown while the secondary is not, in which case the
    /// secondary entry is taken. When both have the same status and the primary's message is empty,
    /// the secondary's message is copied onto the primary entry. Example: primary [Succeeded,
    /// Unknown] and secondary [Failed, Succeeded, Failed] give [Succeeded, Succeeded, Failed].
    /// </summary>
    private static IReadOnlyList<T> Combine<T>(IReadOnlyList<T> primaryResults, IReadOnlyList<T> secondaryResults, Func<T, string, T> setMessageFunc) where T : IModifiedConfigurationResult
    {
        var results = new T[Math.Max(primaryResults.Count, secondaryResults.Count)];

        for (int i = 0; i < primaryResults.Count; i++)
        {
            results[i] = primaryResults[i];
        }

        for (int i = 0; i < secondaryResults.Count; i++)
        {
            // Slots past the end of the primary list are still default, so the secondary fills
            // them.
            if(results[i] is null)
            {
                results[i] = secondaryResults[i];
            }
            else if (secondaryResults[i].Status != ModifiedConfigurationStatus.Unknown && results[i].Status is ModifiedConfigurationStatus.Unknown)
            {
                results[i] = secondaryResults[i];
            }
            else if(secondaryResults[i].Status == results[i].Status && string.IsNullOrEmpty(results[i].Message))
            {
                results[i] = setMessageFunc(results[i], secondaryResults[i].Message);
            }
        }

        return results;
    }
}
