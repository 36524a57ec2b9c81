/*
 * Abstracts host name, domain name and unicast address lookup behind
 * System.Net.NetworkInformation's collection type.
 */
using System.Net.NetworkInformation;

namespace Velletec.MemoryCache.Client {
    internal interface IIPGlobalProperties {
        public string HostName { get; }
        public string DomainName { get; }
        public UnicastIPAddressInformationCollection GetUnicastAddresses();
    }
}
