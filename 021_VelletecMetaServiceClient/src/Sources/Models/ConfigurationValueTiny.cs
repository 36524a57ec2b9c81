/*
 * Reduced value shape holding just key, value, type and state, which ToConfigurationItem maps to
 * an abstraction item through the Extensions converters.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Sources.Models;

internal class ConfigurationValueTiny
{
    public string? Key { get; set; }

    public string Value { get; set; }

    public ConfigurationValueType Type { get; set; }

    public State State { get; set; }

    public IConfigurationItem ToConfigurationItem()
    {
        return new ConfigurationItem(State.ToAbstractionVisibility(), Key, Value, Type.ToAbstractionValueType());
    }
}
