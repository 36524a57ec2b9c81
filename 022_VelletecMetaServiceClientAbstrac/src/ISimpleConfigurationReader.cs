/*
 * Item-level read contract keyed by string. It offers an existence check, lookup of a single item,
 * and lists of items under a key. Each lookup has a try form that also returns a contains flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Abstractions
{
    public interface ISimpleConfigurationReader
    {
        Task<bool> ContainsKeyAsync(string key);
        Task<IConfigurationItem> GetItemAsync(string key);
        Task<IEnumerable<IConfigurationItem>> GetItemsAsync(string key, int depth, bool includeSelf);
        Task<(bool contains, IConfigurationItem item)> TryGetItemAsync(string key);
        Task<(bool contains, IEnumerable<IConfigurationItem> items)> TryGetItemsAsync(string key, int depth, bool includeSelf);
    }
}
