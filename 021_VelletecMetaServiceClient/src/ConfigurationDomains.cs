/*
 * Read-only map of configuration domains keyed by domain ID under DomainId.IdComparer, filled
 * through the nested Builder. The builder accepts domains, key/value pairs or
 * ConfigurationDomainInfo records. Each of these is funnelled into one AddRange that keys every
 * entry by its own DomainId. Build copies the entries into a new dictionary, so later builder
 * changes do not reach a result already built.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Sources.Models;

namespace Velletec.MetaService.Client;

internal class ConfigurationDomains : ReadOnlyDictionary<string, IConfigurationDomain>, IConfigurationDomains
{
    /// <summary>
    /// Shared instance with no domains, using the same ID comparer as built maps.
    /// </summary>
    public static readonly IConfigurationDomains Empty = new ConfigurationDomains();

    private static readonly IEqualityComparer<string> DomainIdComparer = DomainId.IdComparer;

    #region Construction

    private ConfigurationDomains()
        : base(new Dictionary<string, IConfigurationDomain>(DomainIdComparer))
    { }

    private ConfigurationDomains(IDictionary<string, IConfigurationDomain> domains)
        : base(domains)
    { }

    #endregion

    #region Builder

    /// <summary>
    /// Mutable staging dictionary; its Add and AddRange return the builder so calls can be chained.
    /// </summary>
    public sealed class Builder : Dictionary<string, IConfigurationDomain>
    {
        public Builder()
            : base(DomainIdComparer)
        { }

        public Builder(IEnumerable<KeyValuePair<string, IConfigurationDomain>> domains)
            : base(DomainIdComparer)
        {
            AddRange(domains);
        }

        public Builder Add(IConfigurationDomain domain)
        {
            AddRange(new[] { domain });
            return this;
        }

        public Builder AddRange(IEnumerable<KeyValuePair<string, IConfigurationDomain>>? domains)
        {
            // Keys of the incoming pairs are ignored; each domain is re-keyed by its own DomainId.
            AddRange(domains?.Select(x => x.Value));
            return this;
        }

        public Builder AddRange(IEnumerable<ConfigurationDomainInfo>? domains)
        {
            AddRange(domains?.Select(x => x.ToConfigurationDomain()));
            return this;
        }

        public Builder AddRange(IEnumerable<IConfigurationDomain>? domains)
        {
            if (domains == null)
                return this;

            foreach (var domain in domains)
            {
                // Null domains and empty IDs are skipped, and the indexer lets a later domain with
                // an equal ID replace an earlier one.
                if (!string.IsNullOrEmpty(domain?.DomainId))
                    this[domain.DomainId] = domain;
            }

            return this;
        }

        public Builder Remove(string domainId)
        {
            // Removing an ID that is not present does nothing.
            base.Remove(domainId);
            return this;
        }

        public IConfigurationDomains Build()
            => new ConfigurationDomains(this.ToDictionary(x => x.Key, x => x.Value, Comparer));
    }

    #endregion
}
