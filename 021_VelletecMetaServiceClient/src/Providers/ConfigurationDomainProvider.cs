/*
 * Supplies one configuration domain fixed at construction, taken from a domain object, a domain
 * id, or a configuration entry. Only the configuration path can end with no domain, in which case
 * TryGet reports false instead of throwing.
 */
using System;
using Microsoft.Extensions.Configuration;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Providers;

public class ConfigurationDomainProvider : IConfigurationDomainProvider
{
    private readonly IConfigurationDomain? _domain;

    /// <summary>
    /// A null configuration or an empty key name throws, while a missing or empty entry is not an
    /// error here.
    /// </summary>
    public ConfigurationDomainProvider(IConfiguration configuration, string domainIdKey = "DomainId")
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        if (string.IsNullOrEmpty(domainIdKey))
        {
            throw new ArgumentException("The domain ID key cannot be null or empty.", nameof(domainIdKey));
        }

        _domain = GetConfigurationDomain(configuration, domainIdKey);
    }

    public ConfigurationDomainProvider(string domainId)
        : this(new ConfigurationDomain(domainId))
    { }

    public ConfigurationDomainProvider(IConfigurationDomain domain)
    {
        _domain = domain ?? throw new ArgumentNullException(nameof(domain));
    }

    public bool TryGet(out IConfigurationDomain? domain)
    {
        domain = _domain;
        return domain != null;
    }

    /// <summary>
    /// For example, DomainId set to "sales" gives a domain with that id, while an empty or absent
    /// value gives null.
    /// </summary>
    private static IConfigurationDomain? GetConfigurationDomain(IConfiguration configuration, string domainIdKey)
    {
        string domainId = configuration[domainIdKey];
        if (!string.IsNullOrEmpty(domainId))
        {
            return new ConfigurationDomain(domainId);
        }

        return null;
    }
}
