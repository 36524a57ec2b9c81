using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MemoryCache.Client
{
  internal static class IIPGlobalPropertiesExtensions
  {
    /// <summary>
    /// Gets the FQDN of the current host.
    /// </summary>
    /// <param name="ipGlobalProperties">The IPGlobalProperties instance.</param>
    /// <param name="configurationManager">The configuration manager instance.</param>
    /// <returns>Returns the FQDN of the current host.</returns>
    public static string GetFqdn(this IIPGlobalProperties ipGlobalProperties, IConfigurationManager? configurationManager)
    {
      var domainName = ipGlobalProperties.DomainName;
      if (string.IsNullOrEmpty(domainName) && configurationManager != null)
      {
        // Falls back to the configured domain name, blocking on the async reader. With neither
        // source, the bare host name is returned.
        domainName = configurationManager.GetSystemReaderAsync().GetAwaiter().GetResult().Get<string>("Houston.Environment.DomainName") ?? "";
      }

      if (!string.IsNullOrEmpty(domainName))
      {
        // Example: host "Web01" in "Corp.Local" gives "web01.corp.local".
        return $"{ipGlobalProperties.HostName}.{domainName}".ToLower();
      }

      return ipGlobalProperties.HostName.ToLower();
    }
  }
}
