/*
 * Contract for environment lookups: FQDN, configured hosts, and on-premise domain mapping.
 */
using System.Collections.Generic;

namespace Velletec.MemoryCache.Shared.Configuration;

public interface IEnvironmentInfo
{
    string Fqdn { get; }
    EnvironmentHost GetHost(string hostname = null);
    IEnumerable<EnvironmentHost> GetHosts();
    string GetOnPremiseDomainId(string domainId);
}
