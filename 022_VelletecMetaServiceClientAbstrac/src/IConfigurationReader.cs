/*
 * Adds typed access to the item-level reader: single values and collections of T, read under an
 * optional root key. Each read has a get form and a try form that also returns a contains flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Abstractions
{
    public interface IConfigurationReader : ISimpleConfigurationReader
    {
        Task<T> GetAsync<T>(string rootKey = null);
        Task<(bool contains, T value)> TryGetAsync<T>(string rootKey = null);
        Task<IEnumerable<T>> GetCollectionAsync<T>(string rootKey = null);
        Task<(bool contains, IEnumerable<T> export)> TryGetCollectionAsync<T>(string rootKey = null);
    }
}
