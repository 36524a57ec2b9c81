/*
 * Holds configuration items in a read-only dictionary keyed with the meta key comparer, and
 * assembles them through a mutable Builder. The Builder skips null items and items with empty
 * keys, and a later item replaces an earlier one with the same key. Build either copies every
 * entry, or, after FromKey, keeps only the start key and its descendants down to a depth, adding
 * string-typed items for prefixes that have none. Each item is retyped from a matching definition
 * in the optional key set before the result is wrapped.
 */
using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Sources.Models;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using ConfigurationValueType = Velletec.MetaService.Client.Abstractions.ConfigurationValueType;
using MetaKey = Velletec.MetaService.Client.Abstractions.MetaKey;

namespace Velletec.MetaService.Client;

internal class ConfigurationItems : ReadOnlyDictionary<string, IConfigurationItem>, IConfigurationItems
{
  #region Empty
  public static readonly IConfigurationItems Empty = new ConfigurationItems();
  #endregion

  #region Builder
  public sealed class Builder : Dictionary<string, IConfigurationItem>
  {
    private int? _depth;
    private string? _fromKey;

    public Builder() : base(KeyComparer)
    {
    }
    public Builder(IEnumerable<KeyValuePair<string, IConfigurationItem>> items) : base(KeyComparer)
    {
      AddRange(items);
    }
    public Builder(IEnumerable<ConfigurationValueTiny> items) : base(KeyComparer)
    {
      AddRange(items);
    }

    public Builder Add(IConfigurationItem item)
    {
      AddRange([item]);
      return this;
    }
    public Builder AddRange(IEnumerable<KeyValuePair<string, IConfigurationItem>>? items)
    {
      AddRange(items?.Select(x => x.Value));
      return this;
    }
    public Builder AddRange(IEnumerable<ConfigurationValueTiny>? items)
    {
      AddRange(items?.Select(x => x.ToConfigurationItem()));
      return this;
    }
    public Builder AddRange(IEnumerable<IConfigurationItem>? items)
    {
      if (items == null) return this;
      foreach (var item in items.Where(x => !string.IsNullOrEmpty(x?.Key)))
      {
        // The indexer overwrites, so for a duplicate key the last item seen wins.
        this[item!.Key] = item;
      }
      return this;
    }
    public Builder Remove(IConfigurationItem item)
    {
      if (!string.IsNullOrEmpty(item?.Key))
      {
        Remove(item.Key);
      }
      return this;
    }
    /// <summary>
    /// Only records the scope for the next Build. A negative depth is stored as null, which means
    /// no limit.
    /// </summary>
    public Builder FromKey(string fromKey, int? depth = null)
    {
      _fromKey = fromKey;
      _depth = depth >= 0 ? depth : null;
      return this;
    }
    /// <summary>
    /// Hides the base Remove, which returns bool, so removal can be chained. A missing key is
    /// ignored.
    /// </summary>
    public new Builder Remove(string key)
    {
      base.Remove(key);
      return this;
    }

    public IConfigurationItems Build(IConfigurationKeys? basedOnKeys = null)
    {
      return new ConfigurationItems(BuildDictionary(basedOnKeys));
    }

    private IDictionary<string, IConfigurationItem> BuildDictionary(IConfigurationKeys? basedOnKeys = null)
    {
      basedOnKeys ??= ConfigurationKeys.Empty;
      if (string.IsNullOrEmpty(_fromKey))
      {
        // Without a start key every entry is rebuilt into a new dictionary, so later Builder
        // changes do not reach the built result.
        return this.ToDictionary(x => x.Key, x => BuildItem(x.Value, basedOnKeys), Comparer);
      }

      var fromKey = _fromKey.AsMetaKey();
      var anyKeyMatched = false;
      var fromKeyLevel = fromKey.Level;
      // Example: a start key at level 2 with depth 1 gives a limit of 3, so the loop appends only
      // the part at index 2. With no depth the sum saturates at int.MaxValue.
      var levelLimit = AddSafe(fromKeyLevel, _depth ?? int.MaxValue);
      var subKeyItems = new Dictionary<string, IConfigurationItem>(Comparer);
      foreach (var subKey in Keys
        .Select(StringExtensions.AsMetaKey)
        .Where(x => x.IsEqualsOrDescendantOf(fromKey)))
      {
        anyKeyMatched = true;
        var subKeyParts = subKey.KeyParts;
        var resultKey = new StringBuilder(fromKey);
        for (var i = fromKeyLevel;
          i < subKeyParts.Length &&
          i < levelLimit;
          i++)
        {
          if (resultKey.Length > 0) resultKey.Append('.');
          resultKey.Append(subKeyParts[i]);
          // Every prefix on the way down gets an entry, even when the Builder holds no item for
          // it.
          subKeyItems[resultKey.ToString()] = BuildItem(resultKey.ToString(), basedOnKeys);
        }
      }
      if (anyKeyMatched)
      {
        // The start key is added only when some key matched, so a start key with no matches yields
        // an empty result.
        subKeyItems[fromKey] = BuildItem(fromKey, basedOnKeys);
      }
      return subKeyItems;
    }
    private IConfigurationItem BuildItem(string key, IConfigurationKeys basedOnKeys)
    {
      TryGetValue(key, out var item);
      return BuildItem(item ?? new ConfigurationItem(key, ConfigurationValueType.String), basedOnKeys);
    }
    private static IConfigurationItem BuildItem(IConfigurationItem item, IConfigurationKeys basedOnKeys)
    {
      // Without a matching definition the item is returned unchanged; otherwise a copy takes the
      // definition's type.
      if (basedOnKeys?.TryGetKey(item, out var key) != true || key == null) return item;
      return item.BuildUpon().Type(key.Type).Build();
    }

    private static int AddSafe(int a, int b)
    {
      // Clamps instead of overflowing: 3 plus int.MaxValue gives int.MaxValue.
      if (a > 0 && b > int.MaxValue - a) return int.MaxValue;
      if (a < 0 && b < int.MinValue - a) return int.MinValue;
      return a + b;
    }
  }
  #endregion

  private static IEqualityComparer<string> KeyComparer => MetaKey.KeyComparer;

  private ConfigurationItems() : base(new Dictionary<string, IConfigurationItem>(KeyComparer)) { }
  private ConfigurationItems(IDictionary<string, IConfigurationItem> items) : base(items) { }
}
