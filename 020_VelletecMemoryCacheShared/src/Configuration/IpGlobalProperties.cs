/*
 * Passes host name, domain name and unicast addresses through from the platform's
 * IPGlobalProperties. The snapshot object is fetched once in the constructor and reused for every
 * later call.
 */
using System.Net.NetworkInformation;

namespace Velletec.MemoryCache.Shared.Configuration;

internal class IpGlobalProperties : IIpGlobalProperties
{
    private readonly IPGlobalProperties _ipGlobalProperties;

    public IpGlobalProperties()
    {
        this._ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
    }

    public string HostName => _ipGlobalProperties.HostName;
    public string DomainName => _ipGlobalProperties.DomainName;

    public UnicastIPAddressInformationCollection GetUnicastAddresses()
    {
        return _ipGlobalProperties.GetUnicastAddresses();
    }
}
