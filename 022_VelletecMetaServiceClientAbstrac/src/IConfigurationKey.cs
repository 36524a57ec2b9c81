/*
 * Describes a configuration key through read-only properties: key text, binding, value type,
 * realm, level, digest and a culture flag.
 */
using System;

namespace Velletec.MetaService.Client.Abstractions
{
    public interface IConfigurationKey
    {
        BindingType Binding { get; }
        string Digest { get; }
        bool HasCulture { get; }
        string Key { get; }
        int Level { get; }
        ConfigurationValueType Type { get; }
        ValueRealm ValueRealm { get; }
    }
}
