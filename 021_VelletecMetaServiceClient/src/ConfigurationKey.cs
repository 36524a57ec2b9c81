/*
 * Describes one configuration key definition: its value type, binding, culture flag and value
 * realm, with key text and level taken from a parsed meta key.
 */
using Velletec.MetaService.Client.Abstractions;
using System;

namespace Velletec.MetaService.Client;

internal class ConfigurationKey : IConfigurationKey
{
  private readonly MetaKey _metaKey;

  public ConfigurationKey(string key, ConfigurationValueType type = default, BindingType binding = BindingType.Unknown, bool hasCulture = false, ValueRealm valueRealm = ValueRealm.SystemAndDomain)
  {
    _metaKey = new(key);
    // Keys that parse to an empty meta key are rejected.
    if (_metaKey.IsEmpty) throw new ArgumentException("The key cannot be empty.", nameof(key));

    Type = type;
    Binding = binding;
    HasCulture = hasCulture;
    ValueRealm = valueRealm;
    // The digest is always the constant "0".
    Digest = "0";
  }

  public BindingType Binding { get; }
  public string Digest { get; }
  public bool HasCulture { get; }
  public string Key => _metaKey.Key;
  public int Level => _metaKey.Level;
  public ConfigurationValueType Type { get; }
  public ValueRealm ValueRealm { get; }
}
