/*
 * Answers questions about the local environment from the system configuration reader: the
 * machine's FQDN, the configured host list and the lookup of one host in it, and the mapping from
 * a domain id to an on-premise domain id.
 */
using Velletec.MetaService.Client.Abstractions;
using System.Collections.Generic;
using System.Linq;

namespace Velletec.MemoryCache.Shared.Configuration;

public class EnvironmentInfo : IEnvironmentInfo
{
    private const string HostsKey = "Houston.Environment.Hosts";
    private const string AgentMappingFromDomainKey = "Houston.AgentMapping.FromDomain";

    private readonly IIpGlobalProperties _ipGlobalProperties;
    private readonly IConfigurationManager _configurationManager;

    public EnvironmentInfo(IConfigurationManager configurationManager)
    {
        _configurationManager = configurationManager;
        _ipGlobalProperties = new IpGlobalProperties();
    }

    /// <summary>
    /// Recomputed on every read, which may query configuration each time when the machine has no
    /// domain name.
    /// </summary>
    public string Fqdn => _ipGlobalProperties.GetFqdn(_configurationManager);

    public EnvironmentHost GetHost(string hostname = null)
    {
        // An empty argument falls back to this machine's FQDN; an explicit name is lowercased,
        // though the match below ignores case anyway.
        hostname = string.IsNullOrEmpty(hostname) ?
            this.Fqdn :
            hostname.ToLower();
        // Matches an exact name or a configured name that begins with the given name and a dot, so
        // "web01" finds "web01.corp.local". The first match in configuration order wins, and null
        // is returned when none matches.
        return this.GetHosts().FirstOrDefault(hn => hn.Name.Equals(hostname, System.StringComparison.OrdinalIgnoreCase) || hn.Name.StartsWith(hostname + ".", System.StringComparison.OrdinalIgnoreCase));
    }

    public IEnumerable<EnvironmentHost> GetHosts()
    {
        return _configurationManager.GetSystemReader().Get<IEnumerable<EnvironmentHost>>(HostsKey);
    }

    public string GetOnPremiseDomainId(string domainId)
    {
        var reader = _configurationManager.GetSystemReader();
        // For domainId "d1" this builds "Houston.AgentMapping.FromDomain.d1.OnPremiseDomain".
        var key = $"{AgentMappingFromDomainKey}.{domainId}.OnPremiseDomain";

        // A missing or empty mapping maps the domain id to itself.
        if (!reader.TryGetString(key, out var value) || string.IsNullOrEmpty(value))
        {
            value = domainId;
        }

        return value;
    }
}
