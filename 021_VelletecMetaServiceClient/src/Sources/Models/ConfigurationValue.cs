/*
 * Carries one configuration value in the model shape. It is built from an abstraction item or a
 * modified item, and ToConfigurationItem converts it back. The modified-item constructor first
 * runs the item constructor on its Item, so the item's null check and enum mapping happen before
 * culture and import criteria are set.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Sources.Models;

internal class ConfigurationValue
{
    public ConfigurationValue()
    {
    }

    public ConfigurationValue(IModifiedConfigurationItem modifiedItem) : this(modifiedItem?.Item)
    {
        if (modifiedItem == null)
        {
            throw new ArgumentNullException(nameof(modifiedItem));
        }

        Culture = modifiedItem.Culture.ToString();
        // OverrideExisting true gives AddValue and false gives AddValueOnce; the result mapping in
        // Extensions reverses this by testing for AddValue.
        ImportCriteria = modifiedItem.OverrideExisting ? ImportCriteria.AddValue : ImportCriteria.AddValueOnce;
    }

    public ConfigurationValue(IConfigurationItem item)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        Key = item.Key;
        // The type and visibility converters throw ArgumentOutOfRangeException for any enum value
        // they do not list.
        Type = item.Type.ToModelValueType();
        Value = item.Value;
        State = item.Visibility.ToModelState();
        ValueSelectionList = new List<string>();
    }

    public IEnumerable<string>? ValueSelectionList { get; set; }

    public string? ToolTipText { get; set; }

    public string? DisplayName { get; set; }

    public string? Description { get; set; }

    public bool IsSystemValue { get; set; }

    public State State { get; set; }

    public string? Culture { get; set; }

    public string? Key { get; set; }

    public ConfigurationValueType Type { get; set; }

    public string? Value { get; set; }

    public DateTime DateTime { get; set; }

    public string? User { get; set; }

    public bool HasCulture { get; set; }

    public string? MetaKeyField { get; set; }

    public string? ItemId { get; set; }

    public MetaBindingType Binding { get; set; }

    public ImportCriteria ImportCriteria { get; set; }

    public ValueRealm ValueRealm { get; set; }

    public string? ValidateInfo { get; set; }

    /// <summary>
    /// Only State, Key, Value and Type go back into the item; culture, import criteria and the
    /// other fields are not carried.
    /// </summary>
    public IConfigurationItem ToConfigurationItem()
    {
        return new ConfigurationItem(State.ToAbstractionVisibility(), Key, Value, Type.ToAbstractionValueType());
    }
}
