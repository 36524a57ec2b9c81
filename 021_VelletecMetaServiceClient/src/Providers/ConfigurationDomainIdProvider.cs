/*
 * Reduces a domain provider to just the domain id: the id is read from the domain when the inner
 * provider finds one, otherwise null is reported with false. Each call asks the inner provider
 * again.
 */
using System;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Providers;

internal class ConfigurationDomainIdProvider : IConfigurationDomainIdProvider
{
    private readonly IConfigurationDomainProvider _domainProvider;

    public ConfigurationDomainIdProvider(IConfigurationDomainProvider domainProvider)
    {
        _domainProvider = domainProvider ?? throw new ArgumentNullException(nameof(domainProvider));
    }

    public bool TryGet(out string? domainId)
    {
        if(_domainProvider.TryGet(out var domain))
        {
            domainId = domain.DomainId;
            return true;
        }

        domainId = null;
        return false;
    }
}
