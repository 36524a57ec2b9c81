using System;

namespace Velletec.MetaService.Client.Script.ScriptConstants
{
	/// <summary>
	/// Meta key binding types used for access control.
	/// </summary>
	[Flags]
	internal enum ScriptBindingType
	{
		/// <summary>Unknown or not set.</summary>
		Unknown = 1 << 0,

		/// <summary>Only for internal components.</summary>
		Internal = 1 << 1,

		/// <summary>Trusted by the service.</summary>
		Trusted = 1 << 2,

		/// <summary>Trusted by the domain.</summary>
		Domain = 1 << 3,

		/// <summary>Public, accessible by anybody.</summary>
		Public = 1 << 4,
	}

	/// <summary>
	/// Meta key/redirect/setting value types.
	/// </summary>
	internal enum ScriptKeyValueType
	{
		/// <summary>Undefined.</summary>
		Undefined,

		/// <summary>Meta key.</summary>
		Node,

		/// <summary>List of other meta keys.</summary>
		List,

		/// <summary>String.</summary>
		String,

		/// <summary>Integer.</summary>
		Int,

		/// <summary>Date/time.</summary>
		DateTime,

		/// <summary>Boolean.</summary>
		Bool,

		/// <summary>Html string.</summary>
		Html,

		/// <summary>Password</summary>
		Password,
	}

	/// <summary>
	/// Meta redirect realms.
	/// </summary>
	internal enum ScriptValueRealm
	{
		/// <summary>
		/// A kernel system meta redirect.
		/// The 'system.core.default' and can be overriden by the 'system.core.maps.value'.
		/// </summary>
		System = 1,

		/// <summary>
		/// A domain meta redirect.
		/// The 'domain.core.maps.system.core.default' and an be overriden by the 'domain.core.default'.
		/// </summary>
		Domain = 2,

		/// <summary>
		/// Both domain and system meta redirects.
		/// </summary>
		SystemAndDomain = 3,
	}

	/// <summary>
	/// Meta key visibility.
	/// </summary>
	internal enum ScriptVisibility
	{
		/// <summary>Hide a meta key value. Can be accessed by parent meta keys.</summary>
		Hidden = 0,

		/// <summary>Make a meta key visible. Can be accessed by anyone.</summary>
		Visible = 1,

		/// <summary>Make a meta key read only. Can be accessed by anyone. Cannot be set externally.</summary>
		ReadOnly = 2,
	}

	/// <summary>
	/// Script culture.
	/// </summary>
	internal enum ScriptCulture
	{
		/// <summary>The current local culture.</summary>
		Local = 0,

		/// <summary>The invariant global culture.</summary>
		Global = 1,
	}
}
