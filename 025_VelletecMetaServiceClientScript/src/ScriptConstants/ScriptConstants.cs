/*
 * Declares the words a script may use for visibility, key type, binding, culture and realm, and
 * maps them to the abstraction enums. Script text is parsed into these enums case-insensitively,
 * and the ToAbstractionEnum extensions then convert them. Each switch throws
 * ArgumentOutOfRangeException for a value outside the declared members, which Enum.TryParse can
 * produce from numeric text such as "9".
 */
using System;

using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Script.ScriptConstants
{
    internal enum ScriptVisibility
    {
        None,
        Hidden,
        Immutabled,
        Mutable
    }

    internal enum ScriptKeyValueType
    {
        Simple,
        List,
        Set
    }

    internal enum ScriptBindingType
    {
        Bound,
        Single
    }

    /// <summary>
    /// Only Local marks a key as having culture; Independent means it has none.
    /// </summary>
    internal enum ScriptCulture
    {
        Independent,
        Local
    }

    /// <summary>
    /// SystemAndDomain lets a script name both realms in one word, as an alternative to the pair
    /// "system,domain".
    /// </summary>
    internal enum ScriptValueRealm
    {
        None,
        System,
        Domain,
        SystemAndDomain
    }

    internal static class MappingExtensions
    {
        internal static ConfigurationValueType ToAbstractionEnum(this ScriptKeyValueType type)
        {
            return type switch
            {
                ScriptKeyValueType.Simple => ConfigurationValueType.Simple,
                ScriptKeyValueType.List => ConfigurationValueType.List,
                ScriptKeyValueType.Set => ConfigurationValueType.Set,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, "Non-existing enum"),
            };
        }

        internal static BindingType ToAbstractionEnum(this ScriptBindingType binding)
        {
            return binding switch
            {
                ScriptBindingType.Bound => BindingType.Bound,
                ScriptBindingType.Single => BindingType.Single,
                _ => throw new ArgumentOutOfRangeException(nameof(binding), binding, "Non-existing enum"),
            };
        }

        /// <summary>
        /// SystemAndDomain becomes the bitwise combination of ValueRealm.System and
        /// ValueRealm.Domain rather than a single member.
        /// </summary>
        internal static ValueRealm ToAbstractionEnum(this ScriptValueRealm realm)
        {
            return realm switch
            {
                ScriptValueRealm.None => ValueRealm.None,
                ScriptValueRealm.System => ValueRealm.System,
                ScriptValueRealm.Domain => ValueRealm.Domain,
                ScriptValueRealm.SystemAndDomain => ValueRealm.System | ValueRealm.Domain,
                _ => throw new ArgumentOutOfRangeException(nameof(realm), realm, "Non-existing enum"),
            };
        }

        /// <summary>
        /// The script word Immutabled maps to Visibility.Immutable; the other members map to their
        /// namesakes.
        /// </summary>
        internal static Visibility ToAbstractionEnum(this ScriptVisibility visibility)
        {
            return visibility switch
            {
                ScriptVisibility.None => Visibility.None,
                ScriptVisibility.Hidden => Visibility.Hidden,
                ScriptVisibility.Immutabled => Visibility.Immutable,
                ScriptVisibility.Mutable => Visibility.Mutable,
                _ => throw new ArgumentOutOfRangeException(nameof(visibility), visibility, "Non-existing enum"),
            };
        }
    }
}
