/*
 * Exposes the FQDN, hosts (one by optional name, or all) and on-premise domain ids.
 */
namespace Velletec.MemoryCache.Client {
    internal interface IEnvironmentInfo {
        public string Fqdn { get; }
        public EnvironmentHost? GetHost(string? hostname = null);
        public IEnumerable<EnvironmentHost> GetHosts();
        public string? GetOnPremiseDomainId(string domainId);

    }
}
