/*
 * Holds configuration key definitions in a read-only dictionary and matches configuration items
 * against them by pattern. A mutable Builder skips null definitions and definitions with empty
 * keys, and a later definition replaces an earlier one with the same key. Build copies the
 * definitions into a new instance. Both the built set and the Builder find an item's definition
 * with the same part-by-part match, returning the first match in the order of the dictionary's
 * values.
 */
using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;

namespace Velletec.MetaService.Client;

internal class ConfigurationKeys : ReadOnlyDictionary<string, IConfigurationKey>, IConfigurationKeys
{
  #region Empty
  public static readonly IConfigurationKeys Empty = new ConfigurationKeys();
  #endregion
  #region Builder
  public sealed class Builder : Dictionary<string, IConfigurationKey>
  {
    public Builder() : base(KeyComparer)
    {
    }

    public Builder Add(IConfigurationKey key)
    {
      AddRange([key]);
      return this;
    }
    public Builder Add(IModifiedConfigurationKey modifiedKey)
    {
      Add(modifiedKey?.Key);
      return this;
    }
    public Builder AddRange(IEnumerable<IConfigurationKey>? keys)
    {
      if (keys == null) return this;
      foreach (var key in keys.Where(x => !string.IsNullOrEmpty(x?.Key)))
      {
        this[key!.Key] = key;
      }
      return this;
    }
    public Builder Remove(IConfigurationKey key)
    {
      if (!string.IsNullOrEmpty(key?.Key))
      {
        Remove(key.Key);
      }
      return this;
    }
    public Builder Remove(IModifiedConfigurationKey modifiedKey)
    {
      Remove(modifiedKey?.Key);
      return this;
    }

    /// <summary>
    /// Copies into a new dictionary, so the built set does not change with later Builder edits.
    /// </summary>
    public IConfigurationKeys Build() => new ConfigurationKeys(this.ToDictionary(x => x.Key, x => x.Value, Comparer));
    public bool TryGetValue(IConfigurationItem item, out IConfigurationKey? key)
    {
      key = FirstOrDefault(Values, item);
      return key != null;
    }
  }
  #endregion

  private static readonly IEqualityComparer<string> KeyComparer = MetaKey.KeyComparer;

  private ConfigurationKeys() : base(new Dictionary<string, IConfigurationKey>(KeyComparer)) { }
  private ConfigurationKeys(IDictionary<string, IConfigurationKey> keys) : base(keys) { }

  public bool TryGetKey(IConfigurationItem item, out IConfigurationKey? key)
  {
    key = FirstOrDefault(item);
    return key != null;
  }

  private IConfigurationKey? FirstOrDefault(IConfigurationItem item) => FirstOrDefault(Values, item);

  private static IConfigurationKey? FirstOrDefault(IEnumerable<IConfigurationKey> keys, IConfigurationItem item)
  {
    if (keys == null) return null;

    return keys.FirstOrDefault(x =>
    {
      // A null key on either side is treated as the empty string.
      var keyParts = (x?.Key ?? string.Empty).AsMetaKey().KeyParts;
      var itemParts = (item?.Key ?? string.Empty).AsMetaKey().KeyParts;
      // A pattern matches only items with the same number of parts, so "a.*" matches "a.x" but not
      // "a.x.y".
      if (keyParts.Length != itemParts.Length) return false;

      for (var i = 0; i < keyParts.Length; i++)
      {
        var keyPart = keyParts[i];
        var itemPart = itemParts[i];
        // A "*" part matches any part. An "n" part matches any part that parses as an integer, so
        // "a.n.b" matches "a.3.b" but not "a.x.b".
        if (keyPart == "*") continue;
        if (KeyComparer.Equals(keyPart, "n") && int.TryParse(itemPart, out _)) continue;
        if (!KeyComparer.Equals(keyPart, itemPart)) return false;
      }
      return true;
    });
  }
}
