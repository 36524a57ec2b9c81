/*
 * Builds this machine's lowercase fully qualified name from its host name and domain name. When
 * the machine reports no domain, it reads the domain name from system configuration instead.
 */
using Velletec.MetaService.Client.Abstractions;
using System;

namespace Velletec.MemoryCache.Shared.Configuration
{
    internal static class IpGlobalPropertiesExtensions
    {
        public static string GetFqdn(this IIpGlobalProperties ipGlobalProperties, IConfigurationManager configurationManager)
        {
            var domainName = ipGlobalProperties.DomainName;
            if (string.IsNullOrEmpty(domainName))
            {
                // Blocks on the asynchronous reader because this method is synchronous.
                var reader = configurationManager.GetSystemReaderAsync().GetAwaiter().GetResult();
                domainName = reader.Get<string>("Houston.Environment.DomainName") ?? "";
            }
            if (!string.IsNullOrEmpty(domainName))
            {
                // Host "Web01" with domain "Corp.local" gives "web01.corp.local"; with no domain
                // from either source, only "web01" is returned.
                return $"{ipGlobalProperties.HostName}.{domainName}".ToLower();
            }
            return ipGlobalProperties.HostName.ToLower();
        }
    }
}
