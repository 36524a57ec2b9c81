using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MemoryCache.Client
{
  internal class EnvironmentInfo : IEnvironmentInfo
  {
    const string HostsKey = "Houston.Environment.Hosts";
    const string AgentMappingFromDomainKey = "Houston.AgentMapping.FromDomain";
    private readonly IConfigurationManager? _configurationManager;
    private readonly IIPGlobalProperties _ipGlobalProperties;

    /// <summary>
    /// Without a configuration manager (no meta service registered) the FQDN comes from the machine
    /// alone.
    /// </summary>
    public EnvironmentInfo(IIPGlobalProperties iPGlobalProperties, IConfigurationManager? configurationManager = null)
    {
      _configurationManager = configurationManager;
      _ipGlobalProperties = iPGlobalProperties;
    }

    public string Fqdn => _ipGlobalProperties.GetFqdn(_configurationManager);

    public EnvironmentHost? GetHost(string? hostname = null)
    {
      // Without an argument the lookup uses this machine's FQDN; the comparison below ignores
      // case.
      hostname = string.IsNullOrEmpty(hostname) ? Fqdn : hostname.ToLower();

      // A configured name matches exactly, or as a longer name that starts with the given one plus
      // a dot. So "web01" finds "web01.corp".
      return GetHosts().FirstOrDefault(h => h.Name.Equals(hostname, StringComparison.OrdinalIgnoreCase) || h.Name.StartsWith(hostname + ".", StringComparison.OrdinalIgnoreCase));
    }

    public IEnumerable<EnvironmentHost> GetHosts()
    {
      var reader = _configurationManager.GetSystemReader();
      return reader.Get<IEnumerable<EnvironmentHost>>(HostsKey);
    }

    /// <summary>
    /// Gets the OnPremiseDomainId from the configuration. If it is not set, the passed domainId is returned.
    /// </summary>
    /// <param name="domainId">The domain id to look up.</param>
    /// <returns>Returns the OnPremiseDomainId from the configuration. If it is not set, the passed domainId is returned.</returns>
    public string GetOnPremiseDomainId(string domainId)
    {
      var reader = _configurationManager.GetSystemReader();
      // Example: domain "d1" reads "Houston.AgentMapping.FromDomain.d1.OnPremiseDomain". A missing
      // or empty value returns domainId unchanged.
      var key = AgentMappingFromDomainKey + "." + domainId + ".OnPremiseDomain";
      if (!reader.TryGetString(key, out var onPremiseDomain) || string.IsNullOrEmpty(onPremiseDomain))
      {
        onPremiseDomain = domainId;
      }

      return onPremiseDomain;
    }
  }
}
