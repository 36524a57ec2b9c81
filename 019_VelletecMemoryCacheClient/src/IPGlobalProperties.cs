/*
 * Exposes the machine's host name, domain name and unicast addresses from the platform network
 * properties through IIPGlobalProperties, which the FQDN logic reads.
 */
using System.Net.NetworkInformation;
namespace Velletec.MemoryCache.Client
{
  class IPGlobalProperties : IIPGlobalProperties
  {
    private readonly System.Net.NetworkInformation.IPGlobalProperties _ipGlobalProperties;

    public IPGlobalProperties()
    {
      _ipGlobalProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
    }
    public string HostName => _ipGlobalProperties.HostName;
    public string DomainName => _ipGlobalProperties.DomainName;

    public UnicastIPAddressInformationCollection GetUnicastAddresses()
    {
      return _ipGlobalProperties.GetUnicastAddresses();
    }
  }
}
