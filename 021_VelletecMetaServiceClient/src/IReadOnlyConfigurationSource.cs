/*
 * The asynchronous read side of a configuration source. It lists all domains and fetches one
 * domain by id with a success flag. It also returns items under a key for a culture down to a
 * given depth, either for one domain id or for a whole set of domains at once.
 */
using Velletec.MetaService.Client.Abstractions;
using System.Globalization;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client
{
    internal interface IReadOnlyConfigurationSource
    {
        Task<IConfigurationDomains> GetAllConfigurationDomainsAsync();
        
        Task<IConfigurationItems> GetConfigurationItemsAsync(string domainId, string key, CultureInfo culture, int depth);

        Task<(bool Succeeded, IConfigurationDomain? Domain)> TryGetConfigurationDomainAsync(string domainId);
        
        Task<IDomainsConfigurationItems> GetDomainsConfigurationItemsAsync(
            IConfigurationDomains domains, string key, CultureInfo culture, int depth);
    }
}
