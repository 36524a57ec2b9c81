/*
 * Narrow view of machine network properties, kept behind an interface for substitution.
 */
using System.Net.NetworkInformation;

namespace Velletec.MemoryCache.Shared.Configuration;

internal interface IIpGlobalProperties
{
    string HostName { get; }
    string DomainName { get; }
    UnicastIPAddressInformationCollection GetUnicastAddresses();
}
