using System.Collections.Concurrent;
using System.Globalization;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Extensions;

namespace Velletec.MetaService.Client.Sources;

/// <summary>
/// Thread-safe cache of one domain's items per culture. Items are added a whole root key at a time;
/// a root counts as loaded once its root item is cached (an empty root is cached as a root-only
/// marker item of type Undefined without a value, which is never returned).
/// </summary>
internal class ConcurrentConfigurationItemsCache
{
    private readonly ConcurrentDictionary<string, IConfigurationItems> _itemsByCulture = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Merges the items into the culture's cached items; items of the same key are replaced.
    /// </summary>
    public void AddOrUpdateItems(CultureInfo culture, IConfigurationItems items)
    {
        _itemsByCulture.AddOrUpdate(
            GetCultureKey(culture),
            _ => new ConfigurationItems.Builder(items).Build(),
            (_, cached) => new ConfigurationItems.Builder(cached).AddRange(items).Build());
    }

    /// <summary>
    /// Gets the cached items for a key down to depth levels (the key's own item included), when the
    /// key's root is loaded for the culture. A loaded root without the key gives true and no items.
    /// </summary>
    public bool TryGetItems(string key, int depth, CultureInfo culture, out IConfigurationItems items)
    {
        items = null!;
        if (string.IsNullOrEmpty(key)
            || !_itemsByCulture.TryGetValue(GetCultureKey(culture), out var cached)
            || !cached.ContainsKey(key.AsMetaKey().RootKey))
        {
            return false;
        }

        var builder = new ConfigurationItems.Builder(cached.Where(x => !IsEmptyRootMarker(x.Value)));
        items = builder.FromKey(key, depth).Build();
        return true;
    }

    private static bool IsEmptyRootMarker(IConfigurationItem item)
        => item.Type == ConfigurationValueType.Undefined && item.Value == null && item.Level == 1;

    private static string GetCultureKey(CultureInfo culture) => culture?.Name ?? string.Empty;
}
