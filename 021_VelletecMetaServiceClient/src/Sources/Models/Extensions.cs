/*
 * Converts between this client's model types and the abstraction types, in both directions. The
 * enum converters are exhaustive switches that throw ArgumentOutOfRangeException on any value they
 * do not list, including undefined numeric casts. The sequence converters treat a null source as
 * empty and return lazy Select queries. Each element is therefore converted, and may throw, only
 * when the result is enumerated, and again on every enumeration. Outgoing modified items become
 * StateListItem entries, and StateListItem results coming back become modified item or key results
 * that carry a status and a message.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Sources.Models;

internal static class Extensions
{
    public static IEnumerable<IModifiedConfigurationKeyResult> ToModifiedConfigurationKeyResults(
        this IEnumerable<StateListItem<MetaKey>> stateListItems)
    {
        // Example: a null list yields an empty sequence rather than an exception, and three
        // entries yield three results in the same order.
        return (stateListItems ?? []).Select(ToModifiedConfigurationKeyResult);
    }

    private static IModifiedConfigurationKeyResult ToModifiedConfigurationKeyResult(
        this StateListItem<MetaKey> stateListItem)
    {
        // State supplies the action and Result the status, and ResultMessage is passed through
        // unchanged.
        return new ModifiedConfigurationKeyResult(
            new ModifiedConfigurationKey(
                ToAbstractionAction(stateListItem.State),
                stateListItem.Item.ToConfigurationKey()),
            ToAbstractionStatus(stateListItem.Result),
            stateListItem.ResultMessage);
    }

    public static IEnumerable<IModifiedConfigurationItemResult> ToModifiedConfigurationItemResults(this IEnumerable<StateListItem<ConfigurationValue>> stateListItems)
    {
        return (stateListItems ?? []).Select(ToModifiedConfigurationItemResult);
    }

    /// <summary>
    /// ImportCriteria AddValue is read back as OverrideExisting true and any other criteria as
    /// false, mirroring the ConfigurationValue constructor; the culture string goes through
    /// Culture.From.
    /// </summary>
    private static IModifiedConfigurationItemResult ToModifiedConfigurationItemResult(this StateListItem<ConfigurationValue> stateListItem)
    {
        return new ModifiedConfigurationItemResult(new ModifiedConfigurationItem(
            ToAbstractionAction(stateListItem.State),
            stateListItem.Item.ToConfigurationItem(),
            stateListItem.Item.ImportCriteria == ImportCriteria.AddValue,
            Culture.From(stateListItem.Item.Culture)),
            ToAbstractionStatus(stateListItem.Result),
            stateListItem.ResultMessage);
    }

    /// <summary>
    /// Maps name for name; ToModelItemState is the reverse direction.
    /// </summary>
    private static ModifiedConfigurationAction ToAbstractionAction(this ItemState state)
    {
        return state switch
        {
            ItemState.Detached => ModifiedConfigurationAction.Detached,
            ItemState.Unchanged => ModifiedConfigurationAction.Unchanged,
            ItemState.Added => ModifiedConfigurationAction.Added,
            ItemState.Deleted => ModifiedConfigurationAction.Deleted,
            ItemState.Modified => ModifiedConfigurationAction.Modified,
            ItemState.Validated => ModifiedConfigurationAction.Validated,
            _ => throw new ArgumentOutOfRangeException(nameof(state), state, null),
        };
    }

    /// <summary>
    /// Called only from ToConfigurationKey; ToModelBindingType is its inverse.
    /// </summary>
    private static BindingType ToAbstractionBindingType(this MetaBindingType bindingType)
    {
        return bindingType switch
        {
            MetaBindingType.Unknown => BindingType.Unknown,
            MetaBindingType.Internal => BindingType.Internal,
            MetaBindingType.Trusted => BindingType.Trusted,
            MetaBindingType.Domain => BindingType.Domain,
            MetaBindingType.Public => BindingType.Public,
            _ => throw new ArgumentOutOfRangeException(nameof(bindingType), bindingType, null),
        };
    }

    /// <summary>
    /// Result names with underscores map to the joined abstraction names, for example
    /// Failed_AlreadyExists to FailedAlreadyExists.
    /// </summary>
    private static ModifiedConfigurationStatus ToAbstractionStatus(this ItemResult itemResult)
    {
        return itemResult switch
        {
            ItemResult.Unknown => ModifiedConfigurationStatus.Unknown,
            ItemResult.Succeeded => ModifiedConfigurationStatus.Succeeded,
            ItemResult.Failed => ModifiedConfigurationStatus.Failed,
            ItemResult.Failed_AlreadyExists => ModifiedConfigurationStatus.FailedAlreadyExists,
            ItemResult.Failed_DoesNotExist => ModifiedConfigurationStatus.FailedDoesNotExist,
            ItemResult.Failed_DataValidation => ModifiedConfigurationStatus.FailedDataValidation,
            ItemResult.Failed_ReferenceValidation => ModifiedConfigurationStatus.FailedReferenceValidation,
            _ => throw new ArgumentOutOfRangeException(nameof(itemResult), itemResult, null),
        };
    }

    /// <summary>
    /// Has the same cases as ToAbstractionValueType; ToConfigurationKey uses this private one.
    /// </summary>
    private static Abstractions.ConfigurationValueType ToAbstractionType(this ConfigurationValueType type)
    {
        return type switch
        {
            ConfigurationValueType.Undefined => Abstractions.ConfigurationValueType.Undefined,
            ConfigurationValueType.Node => Abstractions.ConfigurationValueType.Node,
            ConfigurationValueType.List => Abstractions.ConfigurationValueType.List,
            ConfigurationValueType.String => Abstractions.ConfigurationValueType.String,
            ConfigurationValueType.Int => Abstractions.ConfigurationValueType.Int,
            ConfigurationValueType.DateTime => Abstractions.ConfigurationValueType.DateTime,
            ConfigurationValueType.Bool => Abstractions.ConfigurationValueType.Bool,
            ConfigurationValueType.Html => Abstractions.ConfigurationValueType.Html,
            ConfigurationValueType.Password => Abstractions.ConfigurationValueType.Password,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
        };
    }

    /// <summary>
    /// ValueRealm is treated as flags: System and Domain each map to themselves, and their bitwise
    /// OR maps to SystemAndDomain; any other value throws.
    /// </summary>
    private static Abstractions.ValueRealm ToAbstractionValueRealm(this ValueRealm valueRealm)
    {
        return valueRealm switch
        {
            ValueRealm.System => Abstractions.ValueRealm.System,
            ValueRealm.Domain => Abstractions.ValueRealm.Domain,
            ValueRealm.System | ValueRealm.Domain => Abstractions.ValueRealm.SystemAndDomain,
            _ => throw new ArgumentOutOfRangeException(nameof(valueRealm), valueRealm, null),
        };
    }

    /// <summary>
    /// Used by ConfigurationValue and ConfigurationValueTiny when they turn model values back into
    /// abstraction items.
    /// </summary>
    public static Abstractions.ConfigurationValueType ToAbstractionValueType(this ConfigurationValueType type)
    {
        return type switch
        {
            ConfigurationValueType.Undefined => Abstractions.ConfigurationValueType.Undefined,
            ConfigurationValueType.Node => Abstractions.ConfigurationValueType.Node,
            ConfigurationValueType.List => Abstractions.ConfigurationValueType.List,
            ConfigurationValueType.String => Abstractions.ConfigurationValueType.String,
            ConfigurationValueType.Int => Abstractions.ConfigurationValueType.Int,
            ConfigurationValueType.DateTime => Abstractions.ConfigurationValueType.DateTime,
            ConfigurationValueType.Bool => Abstractions.ConfigurationValueType.Bool,
            ConfigurationValueType.Html => Abstractions.ConfigurationValueType.Html,
            ConfigurationValueType.Password => Abstractions.ConfigurationValueType.Password,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
        };
    }

    /// <summary>
    /// Model State and abstraction Visibility share the three names Hidden, ReadOnly and Visible;
    /// ToModelState is the inverse.
    /// </summary>
    public static Visibility ToAbstractionVisibility(this State state)
    {
        return state switch
        {
            State.Hidden => Visibility.Hidden,
            State.ReadOnly => Visibility.ReadOnly,
            State.Visible => Visibility.Visible,
            _ => throw new ArgumentOutOfRangeException(nameof(state), state, null),
        };
    }

    /// <summary>
    /// Builds the abstraction key from five fields; the Digest and Level that MetaKey holds are not
    /// passed on.
    /// </summary>
    private static IConfigurationKey ToConfigurationKey(this MetaKey metaKey)
    {
        return new ConfigurationKey(
            metaKey.Key,
            metaKey.Type.ToAbstractionType(),
            metaKey.Binding.ToAbstractionBindingType(),
            metaKey.HasCulture,
            metaKey.ValueRealm.ToAbstractionValueRealm());
    }

    public static MetaBindingType ToModelBindingType(this BindingType bindingType)
    {
#pragma warning disable SA1008
        return bindingType switch
        {
            BindingType.Unknown => MetaBindingType.Unknown,
            BindingType.Internal => MetaBindingType.Internal,
            BindingType.Trusted => MetaBindingType.Trusted,
            BindingType.Domain => MetaBindingType.Domain,
            BindingType.Public => MetaBindingType.Public,
            _ => throw new ArgumentOutOfRangeException(nameof(bindingType), bindingType, null),
        };
#pragma warning restore SA1008
    }

    /// <summary>
    /// Called by the StateListItem constructor to store the requested action as the item's State.
    /// </summary>
    public static ItemState ToModelItemState(this ModifiedConfigurationAction action)
    {
        return action switch
        {
            ModifiedConfigurationAction.Detached => ItemState.Detached,
            ModifiedConfigurationAction.Unchanged => ItemState.Unchanged,
            ModifiedConfigurationAction.Added => ItemState.Added,
            ModifiedConfigurationAction.Deleted => ItemState.Deleted,
            ModifiedConfigurationAction.Modified => ItemState.Modified,
            ModifiedConfigurationAction.Validated => ItemState.Validated,
            _ => throw new ArgumentOutOfRangeException(nameof(action), action, null),
        };
    }

    /// <summary>
    /// Inverse of ToAbstractionVisibility, used when ConfigurationValue is built from an
    /// abstraction item.
    /// </summary>
    public static State ToModelState(this Visibility visibility)
    {
        return visibility switch
        {
            Visibility.Hidden => State.Hidden,
            Visibility.ReadOnly => State.ReadOnly,
            Visibility.Visible => State.Visible,
            _ => throw new ArgumentOutOfRangeException(nameof(visibility), visibility, null),
        };
    }

    /// <summary>
    /// Each element runs the ConfigurationValue constructor, so a null element or a null Item
    /// throws ArgumentNullException when the sequence is enumerated.
    /// </summary>
    public static IEnumerable<StateListItem<ConfigurationValue>> ToModelStateListItems(
        this IEnumerable<IModifiedConfigurationItem> modifiedItems)
    {
        return (modifiedItems ?? []).Select(ToModelStateListItem);
    }

    private static StateListItem<ConfigurationValue> ToModelStateListItem(
        this IModifiedConfigurationItem modifiedItem)
    {
        // The action becomes State through ToModelItemState, while Result and ResultMessage are
        // left at their defaults here.
        return new StateListItem<ConfigurationValue>(
            new ConfigurationValue(modifiedItem),
            modifiedItem.Action);
    }

    /// <summary>
    /// The key counterpart: a null Key is accepted, because the MetaKey constructor then leaves
    /// every field at its default.
    /// </summary>
    public static IEnumerable<StateListItem<MetaKey>> ToModelStateListItems(
        this IEnumerable<IModifiedConfigurationKey> modifiedKeys)
    {
        return (modifiedKeys ?? []).Select(ToModelStateListItem);
    }

    private static StateListItem<MetaKey> ToModelStateListItem(
        this IModifiedConfigurationKey modifiedKey)
    {
        // MetaKey copies Digest and Level as well, although ToConfigurationKey drops them on the
        // way back.
        return new StateListItem<MetaKey>(
            new MetaKey(modifiedKey.Key),
            modifiedKey.Action);
    }

    /// <summary>
    /// Inverse of ToAbstractionValueRealm: SystemAndDomain becomes the two flags ORed together.
    /// </summary>
    public static ValueRealm ToModelValueRealm(this Abstractions.ValueRealm valueRealm)
    {
        return valueRealm switch
        {
            Abstractions.ValueRealm.System => ValueRealm.System,
            Abstractions.ValueRealm.Domain => ValueRealm.Domain,
            Abstractions.ValueRealm.SystemAndDomain => ValueRealm.System | ValueRealm.Domain,
            _ => throw new ArgumentOutOfRangeException(nameof(valueRealm), valueRealm, null),
        };
    }

    /// <summary>
    /// Inverse of ToAbstractionValueType, used when ConfigurationValue and MetaKey are built from
    /// abstraction objects.
    /// </summary>
    public static ConfigurationValueType ToModelValueType(this Abstractions.ConfigurationValueType type)
    {
        return type switch
        {
            Abstractions.ConfigurationValueType.Undefined => ConfigurationValueType.Undefined,
            Abstractions.ConfigurationValueType.Node => ConfigurationValueType.Node,
            Abstractions.ConfigurationValueType.List => ConfigurationValueType.List,
            Abstractions.ConfigurationValueType.String => ConfigurationValueType.String,
            Abstractions.ConfigurationValueType.Int => ConfigurationValueType.Int,
            Abstractions.ConfigurationValueType.DateTime => ConfigurationValueType.DateTime,
            Abstractions.ConfigurationValueType.Bool => ConfigurationValueType.Bool,
            Abstractions.ConfigurationValueType.Html => ConfigurationValueType.Html,
            Abstractions.ConfigurationValueType.Password => ConfigurationValueType.Password,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
        };
    }
}
