/*
 * Looks up configuration items for one domain from a read-only source, in the culture the culture
 * provider gives for that domain. The system domain, id "*", is read directly. Any other domain
 * must exist in the source and is read together with the system domain when system fallback is on.
 * The get methods wrap the try methods and turn not-found into exceptions, while the try methods
 * report not-found as false with an empty list.
 */
namespace Velletec.MetaService.Client;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Abstractions;
using Extensions;

internal sealed class SimpleConfigurationReader
	: ISimpleConfigurationReader
{
	// Fields
	private readonly IConfigurationDomain _domain;
	private readonly IReadOnlyConfigurationSource _source;
	private readonly ICultureProvider _cultureProvider;
	private readonly bool _systemFallback;
			
	// Constructors
	internal SimpleConfigurationReader(IConfigurationDomain domain, IReadOnlyConfigurationSource source,
		ICultureProvider cultureProvider, bool systemFallback)
	{
		_domain = domain ?? throw new ArgumentNullException(nameof(domain));
		_source = source ?? throw new ArgumentNullException(nameof(source));
		_cultureProvider = cultureProvider ?? throw new ArgumentNullException(nameof(cultureProvider));
		_systemFallback = systemFallback;
	}

	// Properties
	private static string SystemDomainId => "*";
	/// <summary>
	/// The culture is asked from the provider on every access, not cached.
	/// </summary>
	private CultureInfo Culture => _cultureProvider.Get(_domain);
	private string DomainId => _domain.DomainId;

	// Methods
	#region ISimpleConfigurationReader Methods
	public async Task<bool> ContainsKeyAsync(string key)
	{
		// True only when the exact key has an item; items found only under the key do not count.
		var (valueFound, _) = await TryGetItemAsync(key).ConfigureAwait(false);

		return valueFound;
	}
			
	public async Task<IConfigurationItem> GetItemAsync(string key)
	{
		if (string.IsNullOrEmpty(key))	{	throw new ArgumentException("The key cannot be null or empty.", nameof(key));	}

		var (valueFound, item) = await TryGetItemAsync(key).ConfigureAwait(false);
		
		if (valueFound)	{	return item!;	}
		
		throw new ArgumentException($"The key '{key}' not found.");
	}

	public async Task<IEnumerable<IConfigurationItem>> GetItemsAsync(string key, int depth, bool includeSelf)
	{
		if (string.IsNullOrEmpty(key))	{	throw new ArgumentException("The key cannot be null or empty.", nameof(key));	}

		// The try methods return not-found for an empty key or negative depth, whereas this method
		// throws.
		if (depth < 0)	{	throw new ArgumentException("The depth cannot be less than 0.", nameof(depth));	}

		var (valueFound, values) = await TryGetItemsAsync(key, depth, includeSelf).ConfigureAwait(false);
		
		if (valueFound)	{	return values!;	}
		
		throw new ArgumentException($"The key '{key}' not found.");
	}
	
	public async Task<(bool contains, IConfigurationItem? item)> TryGetItemAsync(string key)
	{
		// Asks for depth 0 including the key itself. Results are sorted with
		// ConfigurationKeyComparer, which puts a key ahead of longer keys that start with it, so
		// the first result is the key's own item when present.
		var (valueFound, values) = await TryGetItemsAsync(key, 0, true).ConfigureAwait(false);

		// On the not-found paths the list is empty, never null, so FirstOrDefault gives null and
		// the result is false.
		var item = values!.FirstOrDefault();

		return item is not null
			? new(true, item)
			: new(false, default);
	}

	public async Task<(bool contains, IEnumerable<IConfigurationItem>? items)> TryGetItemsAsync(string key,
		int depth, bool includeSelf)
	{
		// Invalid input is reported as not found instead of thrown.
		if (string.IsNullOrEmpty(key) || depth < 0) {	return new(false, []);	}

		ConfigurationItems.Builder configurations;

		if (DomainId == SystemDomainId)
		{
			var configurationItems = await _source.GetConfigurationItemsAsync(DomainId, key, Culture, depth)
				.ConfigureAwait(false);

			configurations = configurationItems.BuildUpon();
		}
		else
		{
			var (domainFound, domain) = await _source.TryGetConfigurationDomainAsync(DomainId).ConfigureAwait(false);

			// An unknown domain throws even from the try methods.
			if (!domainFound)	{	throw new InvalidConfigurationDomainException(DomainId);	}

			// With fallback on, the system domain is listed first, ahead of the requested domain.
			var domains = _systemFallback
				? new ConfigurationDomains.Builder().Add(ConfigurationDomain.System).Add(domain!).Build()
				: new ConfigurationDomains.Builder().Add(domain!).Build();
					
			var allConfigurationItems =
				await _source.GetDomainsConfigurationItemsAsync(domains, key, Culture, depth).ConfigureAwait(false);

			// A domain missing from the result leaves its variable null.
			allConfigurationItems.TryGetValue(SystemDomainId, out var systemConfigurationItems);
			allConfigurationItems.TryGetValue(DomainId, out var domainConfigurationItems);
			
			configurations = new();

			// System items are added before the domain's own, so the domain's entries come second
			// when a key appears in both.
			configurations.AddRange(systemConfigurationItems);
			configurations.AddRange(domainConfigurationItems);
		}

		// The requested key itself must be present; for example, asking for a.b when only a.b.c
		// exists returns not found.
		if (!configurations.ContainsKey(key))	{	return new(false, []);	}
		
		// The key was already confirmed, so the result is still true even if removing it leaves an
		// empty list.
		if (!includeSelf)	{	configurations.Remove(key);	}

		// Results are sorted by key so callers get a stable order regardless of source order. Keys
		// are compared part by part, index parts as numbers, so key.2 comes before key.10.
		return new(true, configurations.Build().Values.OrderBy(x => x.Key.Replace('.', ':'),
			Microsoft.Extensions.Configuration.ConfigurationKeyComparer.Instance));
	}
	#endregion
}
