/*
 * Entry-point contract that hands out per-domain objects by domain id: domain metadata, readers,
 * writers and per-user configuration, all obtained asynchronously. It is disposable, and it is
 * resettable through IResettable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Abstractions
{
    public interface IConfigurationManager : IDisposable, IResettable
    {
        string ApplicationKey { get; }
        string SystemDomainId { get; }

        Task<IConfigurationDomain> GetDomainAsync(string domainId);
        /// <summary>
        /// The culture argument is optional and defaults to null; systemFallback is passed
        /// alongside the domain id.
        /// </summary>
        Task<IConfigurationReader> GetReaderAsync(string domainId, bool systemFallback, CultureInfo culture = null);
        Task<IUserConfiguration> GetUserConfigurationAsync(string domainId, string userId, string context = null);
        Task<IConfigurationWriter> GetWriterAsync(string domainId);
        Task<IEnumerable<IConfigurationDomain>> ListDomainsAsync();
        /// <summary>
        /// A tuple form of GetDomainAsync that reports whether the domain was found.
        /// </summary>
        Task<(bool found, IConfigurationDomain domain)> TryGetDomainAsync(string domainId);
    }
}
