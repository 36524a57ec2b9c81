/*
 * Holds configuration items per domain id as a read-only map, filled through a mutable Builder
 * that uses the same domain id comparer for its keys. Every Add and AddRange overload turns its
 * input into pairs of domain id and ConfigurationItems.Builder and passes them to the pair
 * overload, which does the actual merging. Keep, Remove and FromKey then change the builder in
 * place, and Build turns each domain's builder into built items in a new map.
 */
namespace Velletec.MetaService.Client;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Abstractions;
using Extensions;
using Sources.Models;

internal class DomainsConfigurationItems : ReadOnlyDictionary<string, IConfigurationItems>, IDomainsConfigurationItems
{
	// Properties
	private static IEqualityComparer<string> DomainIdComparer => DomainId.IdComparer;

	// Fields
	public static readonly IDomainsConfigurationItems Empty = new DomainsConfigurationItems();

	// Constructors
	private DomainsConfigurationItems() : base(new Dictionary<string, IConfigurationItems>(DomainIdComparer))
	{
	}
	
	private DomainsConfigurationItems(IDictionary<string, IConfigurationItems> domainsItems) : base(domainsItems)
	{
	}

	public sealed class Builder : Dictionary<string, ConfigurationItems.Builder>
	{
		public Builder() : base(DomainIdComparer)
		{
		}

		public Builder(string domainId) : base(DomainIdComparer)
		{
			Add(domainId);
		}

		public Builder(IEnumerable<KeyValuePair<string, IConfigurationDomain>> domains) : base(DomainIdComparer)
		{
			AddRange(domains);
		}
		
		public Builder(IEnumerable<KeyValuePair<string, ConfigurationItems.Builder>> domainsItems) : base(DomainIdComparer)
		{
			AddRange(domainsItems);
		}

		public Builder(IEnumerable<KeyValuePair<string, IConfigurationItems>> domainsItems) : base(DomainIdComparer)
		{
			AddRange(domainsItems);
		}

		public Builder Add(string domainId, IConfigurationItems? domainItems = default)
		{
			// A null domainItems becomes a null builder in the IConfigurationItems overload and
			// then a new empty builder in the pair overload, so Add("d") registers domain d with
			// no items.
			AddRange(new KeyValuePair<string, IConfigurationItems?>[] { new(domainId, domainItems) }!);
			return this;
		}

		public Builder AddRange(IEnumerable<KeyValuePair<string, IConfigurationDomain>>? domains)
		{
			// Only the domain ids are used; each one gets a fresh empty builder, or is merged into
			// an existing one.
			AddRange(domains?.Select(x => new KeyValuePair<string, ConfigurationItems.Builder>(x.Key, new())));
			return this;
		}

		public Builder AddRange(IEnumerable<Builder>? builders)
		{
			if (builders is null) {	return this;	}

			// Each Builder is itself a sequence of id and builder pairs, so this resolves to the
			// pair overload; for ids not yet present, the source's item builder instances are
			// stored by reference.
			foreach (var builder in builders) {	AddRange(builder);	}

			return this;
		}

		public Builder AddRange(IEnumerable<DomainConfigurationValues>? domainsItems)
		{
			// Each entry's domain id is paired with a builder seeded from its ConfigurationValues.
			AddRange(domainsItems?.Select(x => new KeyValuePair<string, ConfigurationItems.Builder>(x.Domain, new(x.ConfigurationValues))));

			return this;
		}
		
		public Builder AddRange(IEnumerable<KeyValuePair<string, IConfigurationItems>>? domainsItems)
		{
			AddRange(domainsItems?.Select(x => new KeyValuePair<string, ConfigurationItems.Builder>(x.Key, x.Value?.BuildUpon())));

			return this;
		}
		
		public Builder AddRange(IEnumerable<KeyValuePair<string, ConfigurationItems.Builder>>? domainsItems)
		{
			if (domainsItems is null)	{	return this;	}

			foreach (var (domainId, domainItems) in domainsItems)
			{
				// Null or empty ids are skipped rather than rejected.
				if (string.IsNullOrEmpty(domainId))	{	continue;	}

				// An id already present, as judged by the domain id comparer, gets the new items
				// added to its existing builder instead of being replaced; a new id keeps the
				// given builder, or a new empty one for null.
				if (ContainsKey(domainId))	{	this[domainId].AddRange(domainItems);	}

				else	{	this[domainId] = domainItems ?? new();	}
			}
		
			return this;
		}

		public Builder FromKey(string fromKey, int? depth = default)
		{
			// Applies the same key and depth to every domain's builder.
			foreach (var builder in Values)	{	builder.FromKey(fromKey, depth);	}

			return this;
		}

		public Builder Keep(IConfigurationDomains? domains)
		{
			return Keep(domains?.Keys);
		}

		public Builder Keep(IEnumerable<string>? domainIds)
		{
			// A null list counts as empty, so Keep(null) removes every domain.
			domainIds ??= Enumerable.Empty<string>();
			
			foreach (var domainId in Keys.Except(domainIds, Comparer))	{	Remove(domainId);	}

			return this;
		}

		public new Builder Remove(string domainId)
		{
			// The bool from the base call is dropped, so removing an unknown id does nothing and
			// still allows chaining.
			base.Remove(domainId);
			return this;
		}
		
		public IDomainsConfigurationItems Build(IConfigurationKeys? basedOnKeys = default)
		{
			return new DomainsConfigurationItems(BuildDictionary(basedOnKeys));
		}

		private IDictionary<string, IConfigurationItems> BuildDictionary(IConfigurationKeys? basedOnKeys = default)
		{
			// Null builders become ConfigurationItems.Empty, and the new dictionary keeps the
			// builder's comparer for id lookups.
			return this.ToDictionary(
				x => x.Key,
				x => x.Value?.Build(basedOnKeys) ?? ConfigurationItems.Empty,
				Comparer);
		}
	}
}
