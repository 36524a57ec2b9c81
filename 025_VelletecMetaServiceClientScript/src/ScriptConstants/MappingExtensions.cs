/*
 * Converts the script's internal enums for value type, visibility, value realm and binding type
 * into the abstraction enums of the same name. Each switch lists its cases explicitly and throws
 * ArgumentOutOfRangeException for any value without a case.
 */
using Velletec.MetaService.Client.Abstractions;

using System;

namespace Velletec.MetaService.Client.Script.ScriptConstants
{
	/// <summary>
	/// Provides extensions for converting between script DSL values and kernel abstraction enums.
	/// </summary>
	internal static class MappingExtensions
	{
		public static ConfigurationValueType ToAbstractionEnum(this ScriptKeyValueType keyValueType)
		{
			// Each of the nine script value types maps to the same-named abstraction value. A cast
			// integer outside 0 to 8, such as 9, reaches the discard arm.
			return keyValueType switch
			{
				ScriptKeyValueType.Undefined => ConfigurationValueType.Undefined,
				ScriptKeyValueType.Node => ConfigurationValueType.Node,
				ScriptKeyValueType.List => ConfigurationValueType.List,
				ScriptKeyValueType.String => ConfigurationValueType.String,
				ScriptKeyValueType.Int => ConfigurationValueType.Int,
				ScriptKeyValueType.DateTime => ConfigurationValueType.DateTime,
				ScriptKeyValueType.Bool => ConfigurationValueType.Bool,
				ScriptKeyValueType.Html => ConfigurationValueType.Html,
				ScriptKeyValueType.Password => ConfigurationValueType.Password,
				_ => throw new ArgumentOutOfRangeException(nameof(keyValueType)),
			};
		}

		public static Visibility ToAbstractionEnum(this ScriptVisibility scriptVisibility)
		{
			return scriptVisibility switch
			{
				ScriptVisibility.Hidden => Visibility.Hidden,
				ScriptVisibility.Visible => Visibility.Visible,
				ScriptVisibility.ReadOnly => Visibility.ReadOnly,
				_ => throw new ArgumentOutOfRangeException(nameof(scriptVisibility)),
			};
		}

		public static ValueRealm ToAbstractionEnum(this ScriptValueRealm scriptValueRealm)
		{
			// Realm values 1 to 3 map directly. A default zero ScriptValueRealm has no case and
			// throws.
			return scriptValueRealm switch
			{
				ScriptValueRealm.System => ValueRealm.System,
				ScriptValueRealm.Domain => ValueRealm.Domain,
				ScriptValueRealm.SystemAndDomain => ValueRealm.SystemAndDomain,
				_ => throw new ArgumentOutOfRangeException(nameof(scriptValueRealm)),
			};
		}

		public static BindingType ToAbstractionEnum(this ScriptBindingType scriptBindingType)
		{
			// ScriptBindingType is a flags enum, but only single flags match. A combined value
			// such as Internal | Public (2 | 16 = 18) falls to the throw arm.
			return scriptBindingType switch
			{
				ScriptBindingType.Unknown => BindingType.Unknown,
				ScriptBindingType.Internal => BindingType.Internal,
				ScriptBindingType.Trusted => BindingType.Trusted,
				ScriptBindingType.Domain => BindingType.Domain,
				ScriptBindingType.Public => BindingType.Public,
				_ => throw new ArgumentOutOfRangeException(nameof(scriptBindingType)),
			};
		}
	}
}
