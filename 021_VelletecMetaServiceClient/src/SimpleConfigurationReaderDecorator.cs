/*
 * Base for reader decorators that forwards every ISimpleConfigurationReader call unchanged to a
 * wrapped reader. The constructor is protected, so only subclasses create it, and all members are
 * virtual so a subclass overrides just the calls it changes.
 */
namespace Velletec.MetaService.Client;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Abstractions;

internal class SimpleConfigurationReaderDecorator : ISimpleConfigurationReader
{
	// Fields
	private readonly ISimpleConfigurationReader _simpleReader;

	// Constructors
	protected SimpleConfigurationReaderDecorator(ISimpleConfigurationReader simpleReader)
	{
		_simpleReader = simpleReader ?? throw new ArgumentNullException(nameof(simpleReader));
	}

	// Methods
	#region ISimpleConfigurationReader Methods
	public virtual Task<bool> ContainsKeyAsync(string key)
	{
		// The inner task is returned without awaiting, so the decorator adds no async state
		// machine and passes results and faults through as they are.
		return _simpleReader.ContainsKeyAsync(key);
	}
			
	public virtual Task<IConfigurationItem> GetItemAsync(string key)
	{
		return _simpleReader.GetItemAsync(key);
	}
			
	public virtual Task<IEnumerable<IConfigurationItem>> GetItemsAsync(string key, int depth, bool includeSelf)
	{
		return _simpleReader.GetItemsAsync(key, depth, includeSelf);
	}
			
	public virtual Task<(bool contains, IConfigurationItem? item)> TryGetItemAsync(string key)
	{
		return _simpleReader.TryGetItemAsync(key);
	}

	public virtual Task<(bool contains, IEnumerable<IConfigurationItem>? items)> TryGetItemsAsync(string key,
		int depth, bool includeSelf)
	{
		return _simpleReader.TryGetItemsAsync(key, depth, includeSelf);
	}
	#endregion
}
