/*
 * Immutable records describing requested changes to configuration items and keys, and the outcome
 * of applying each one. A change pairs an action with the item or key; item changes also carry a
 * culture and whether an existing value may be overwritten. Each result wraps its change with a
 * status and a message. Its nested Builder either starts from a change, with the status at its
 * default, or copies a finished result, so status and message can be set fluently before Build.
 */
namespace Velletec.MetaService.Client;

using System;
using Abstractions;

#region IModifiedConfigurationItem
internal class ModifiedConfigurationItem : IModifiedConfigurationItem
{
	// Constructors
	public ModifiedConfigurationItem(ModifiedConfigurationAction action, IConfigurationItem item,
		Culture? culture = default)
		: this(action, item, true, culture)
	{
	}

	/// <summary>
	/// The shorter constructor passes true for overrideExisting; a null culture becomes
	/// Culture.Fallback, so Culture is never null.
	/// </summary>
	public ModifiedConfigurationItem(ModifiedConfigurationAction action, IConfigurationItem item,
		bool overrideExisting, Culture? culture = default)
	{
		Action = action;
		Item = item ?? throw new ArgumentNullException(nameof(item));
		Culture = culture ?? Culture.Fallback;
		OverrideExisting = overrideExisting;
	}

	// Properties
	public ModifiedConfigurationAction Action { get; }
	public Culture Culture { get; }
	public IConfigurationItem Item { get; }
	public bool OverrideExisting { get; }
}
#endregion

#region IModifiedConfigurationItemResult
internal class ModifiedConfigurationItemResult : IModifiedConfigurationItemResult
{
	// Constructors
	public ModifiedConfigurationItemResult(IModifiedConfigurationItem item, ModifiedConfigurationStatus status,
		string? message = default)
	{
		Item = item ?? throw new ArgumentNullException(nameof(item));
		Status = status;
		// A null message is stored as empty, so Message never returns null.
		Message = message ?? string.Empty;
	}

	// Properties
	public IModifiedConfigurationItem Item { get; }
	public ModifiedConfigurationStatus Status { get; }
	public string Message { get; }

	public sealed class Builder
	{
		// Fields
		private readonly IModifiedConfigurationItem _item;
		private ModifiedConfigurationStatus _status;
		private string? _message;

		// Constructors
		public Builder(IModifiedConfigurationItem item)
		{
			_item = item ?? throw new ArgumentNullException(nameof(item));
			// Status stays at the enum's zero value until Status() is called.
			_status = default;
		}

		public Builder(IModifiedConfigurationItemResult itemResult)
		{
			if (itemResult is null) {	throw new ArgumentNullException(nameof(itemResult));	}

			// Copies all three values, so building without changes gives an equal but separate
			// result.
			_item = itemResult.Item;
			_status = itemResult.Status;
			_message = itemResult.Message;
		}

		// Methods
		public IModifiedConfigurationItemResult Build()
		{
			return new ModifiedConfigurationItemResult(_item, _status, _message);
		}

		public Builder Status(ModifiedConfigurationStatus status)
		{
			_status = status;
			return this;
		}

		public Builder Message(string message)
		{
			// Null is accepted here and becomes an empty string when Build runs the result
			// constructor.
			_message = message;
			return this;
		}
	}
}
#endregion

#region IModifiedConfigurationKey
internal class ModifiedConfigurationKey(ModifiedConfigurationAction action, IConfigurationKey key)
	: IModifiedConfigurationKey
{
	// Properties
	public ModifiedConfigurationAction Action { get; } = action;
	/// <summary>
	/// The null check runs in the property initializer, so a null key throws as soon as the object
	/// is created.
	/// </summary>
	public IConfigurationKey Key { get; } = key ?? throw new ArgumentNullException(nameof(key));
}	
#endregion

#region IModifiedConfigurationKeyResult
/// <summary>
/// Same shape as ModifiedConfigurationItemResult, but for key changes, with the same null-message
/// rule and builder behavior.
/// </summary>
internal class ModifiedConfigurationKeyResult : IModifiedConfigurationKeyResult
{
	// Constructors
	public ModifiedConfigurationKeyResult(IModifiedConfigurationKey key, ModifiedConfigurationStatus status,
		string? message = default)
	{
		Key = key ?? throw new ArgumentNullException(nameof(key));
		Status = status;
		Message = message ?? string.Empty;
	}

	// Properties
	public IModifiedConfigurationKey Key { get; }
	public ModifiedConfigurationStatus Status { get; }
	public string Message { get; }

	public sealed class Builder
	{
		// Fields
		private readonly IModifiedConfigurationKey _key;
		private ModifiedConfigurationStatus _status;
		private string? _message;

		// Constructors
		public Builder(IModifiedConfigurationKey key)
		{
			_key = key ?? throw new ArgumentNullException(nameof(key));
			_status = default;
		}

		public Builder(IModifiedConfigurationKeyResult keyResult)
		{
			if (keyResult is null) {	throw new ArgumentNullException(nameof(keyResult));	}

			_key = keyResult.Key;
			_status = keyResult.Status;
			_message = keyResult.Message;
		}

		// Methods
		public IModifiedConfigurationKeyResult Build()
		{
			return new ModifiedConfigurationKeyResult(_key, _status, _message);
		}

		public Builder Status(ModifiedConfigurationStatus status)
		{
			_status = status;
			return this;
		}

		public Builder Message(string message)
		{
			_message = message;
			return this;
		}
	}
}
#endregion
