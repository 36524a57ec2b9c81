/*
 * Model form of a configuration key's metadata, filled from an abstraction key by converting its
 * type, binding and value realm enums and copying the remaining fields.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Sources.Models;

internal class MetaKey
{
    public MetaKey()
    {
    }

    public MetaKey(IConfigurationKey key)
    {
        // A null key is not an error: the instance keeps its defaults, with Key and Digest null
        // and Level zero.
        if (key is null)
        {
            return;
        }

        Key = key.Key;
        Type = key.Type.ToModelValueType();
        Binding = key.Binding.ToModelBindingType();
        HasCulture = key.HasCulture;
        ValueRealm = key.ValueRealm.ToModelValueRealm();
        Digest = key.Digest;
        Level = key.Level;
    }

    public MetaBindingType Binding { get; set; }

    public string? Digest { get; set; }

    public bool HasCulture { get; set; }

    public string? Key { get; set; }

    public int Level { get; set; }

    public ConfigurationValueType Type { get; set; }

    public ValueRealm ValueRealm { get; set; }
}
