namespace Velletec.MetaService.Client.Script
{
	/// <summary>
	/// Defines actions to execute with meta keys.
	/// </summary>
	public enum KeyAction
	{
		/// <summary>Add/Update a meta key.</summary>
		Add,

		/// <summary>Remove a meta key.</summary>
		Remove,
	}

	/// <summary>
	/// Defines actions to execute with meta key values.
	/// </summary>
	public enum ItemAction
	{
		/// <summary>Allow multiple values.</summary>
		AddValue,

		/// <summary>Allow only one value, add if not exists.</summary>
		AddValueOnce,

		/// <summary>Allow only one value, delete a value by a predicate.</summary>
		RemoveValue,
	}

	/// <summary>
	/// Defines script verbs.
	/// </summary>
	internal enum Verbs
	{
		/// <summary>Set the current domain.</summary>
		SetDomain,

		/// <summary>Add value to domain redirect list.</summary>
		AddDomainValue,

		/// <summary>Add value to system default list.</summary>
		AddSystemValue,

		/// <summary>Add value to domain redirect list exactly one time.</summary>
		AddDomainValueOnce,

		/// <summary>Add value to system default list exactly one time.</summary>
		AddSystemValueOnce,

		/// <summary>Remove a value from domain redirect list.</summary>
		RemoveDomainValue,

		/// <summary>Remove a value from system default list.</summary>
		RemoveSystemValue,

		/// <summary>Add/Update a meta key.</summary>
		AddMetaKey,

		/// <summary>Remove a meta key.</summary>
		RemoveMetaKey,
	}

	/// <summary>
	/// Scripts parse status.
	/// </summary>
	internal enum ParseStatus
	{
		/// <summary>No status.</summary>
		None,

		/// <summary>Read a multi-line string.</summary>
		ReadMultiLine,
	}
}
