/*
 * Extends the read-only source with a write operation that takes a domain id plus modified keys
 * and items, and reports success with an optional write result.
 */
using Velletec.MetaService.Client.Abstractions;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client
{
    internal interface IConfigurationSource : IReadOnlyConfigurationSource
    {
        Task<(bool Succeeded, IConfigurationWriteResult? WriteResult)> TryWriteConfigurationAsync(
            string domainId, IEnumerable<IModifiedConfigurationKey> modifiedKeys,
            IEnumerable<IModifiedConfigurationItem> modifiedItems);
    }
}
