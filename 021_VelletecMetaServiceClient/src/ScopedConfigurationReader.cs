/*
 * Reads configuration for whichever domain the domain provider reports at the moment of each call.
 * Every method first resolves the domain, asks the configuration manager for that domain's reader,
 * and forwards the call with its arguments unchanged. The inner reader's result or exception is
 * passed back as is. Nothing is cached, so two calls can read different domains if the provider's
 * answer changes between them.
 */
namespace Velletec.MetaService.Client;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Abstractions;

internal class ScopedConfigurationReader : IConfigurationReader
{
	// Fields
	private readonly IConfigurationDomainProvider _domainProvider;
	private readonly IConfigurationManager _manager;

	// Constructors
	public ScopedConfigurationReader(IConfigurationDomainProvider domainProvider, IConfigurationManager manager)
	{
		_domainProvider = domainProvider ?? throw new ArgumentNullException(nameof(domainProvider));
		_manager = manager ?? throw new ArgumentNullException(nameof(manager));
	}
		
	// Methods
	private Task<IConfigurationReader> GetReaderAsync()
	{
		// The provider is asked on each call rather than once in the constructor, which is what
		// makes this reader follow the current scope.
		var domain = _domainProvider.Get();
		return _manager.GetReaderAsync(domain);
	}
			
	#region ISimpleConfigurationReader Methods
	public async Task<bool> ContainsKeyAsync(string key)
	{
		// ConfigureAwait(false) on both awaits keeps continuations off any captured
		// synchronization context, as in every method below.
		var reader = await GetReaderAsync().ConfigureAwait(false);
		return await reader.ContainsKeyAsync(key).ConfigureAwait(false);
	}
	#endregion
	
	#region IConfigurationReader Methods
	public async Task<T> GetAsync<T>(string? rootKey = default)
	{
		var reader = await GetReaderAsync().ConfigureAwait(false);
		// A null rootKey is passed through unchanged; the domain's reader decides what it means.
		return await reader.GetAsync<T>(rootKey).ConfigureAwait(false);
	}
	
	public async Task<(bool contains, T? value)> TryGetAsync<T>(string? rootKey = default)
	{
		var reader = await GetReaderAsync().ConfigureAwait(false);
		return await reader.TryGetAsync<T>(rootKey).ConfigureAwait(false);
	}
	
	public async Task<IEnumerable<T>> GetCollectionAsync<T>(string? rootKey = default)
	{
		var reader = await GetReaderAsync().ConfigureAwait(false);
		return await reader.GetCollectionAsync<T>(rootKey).ConfigureAwait(false);
	}
	
	public async Task<(bool contains, IEnumerable<T> export)> TryGetCollectionAsync<T>(string? rootKey = default)
	{
		var reader = await GetReaderAsync().ConfigureAwait(false);
		return await reader.TryGetCollectionAsync<T>(rootKey).ConfigureAwait(false);
	}
	#endregion
	
	#region ISimpleConfigurationReader Methods
	public async Task<IConfigurationItem> GetItemAsync(string key)
	{
		var reader = await GetReaderAsync().ConfigureAwait(false);
		return await reader.GetItemAsync(key).ConfigureAwait(false);
	}
			
	/// <summary>
	/// depth and includeSelf are not checked here; any validation happens in the domain's reader.
	/// </summary>
	public async Task<IEnumerable<IConfigurationItem>> GetItemsAsync(string key, int depth, bool includeSelf)
	{
		var reader = await GetReaderAsync().ConfigureAwait(false);
		return await reader.GetItemsAsync(key, depth, includeSelf).ConfigureAwait(false);
	}
			
	public async Task<(bool contains, IConfigurationItem? item)> TryGetItemAsync(string key)
	{
		var reader = await GetReaderAsync().ConfigureAwait(false);
		return await reader.TryGetItemAsync(key).ConfigureAwait(false);
	}
			
	public async Task<(bool contains, IEnumerable<IConfigurationItem>? items)> TryGetItemsAsync(string key, int depth, bool includeSelf)
	{
		var reader = await GetReaderAsync().ConfigureAwait(false);
		return await reader.TryGetItemsAsync(key, depth, includeSelf).ConfigureAwait(false);
	}
	#endregion
}
