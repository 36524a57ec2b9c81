/*
 * Typed per-user get and set by key, with an optional IStringSerializer for converting values to
 * and from strings.
 */
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Abstractions
{
    public interface IUserConfiguration
    {
        Task<T> GetAsync<T>(string key, IStringSerializer<T> serializer = null);
        Task SetAsync<T>(string key, T value, IStringSerializer<T> serializer = null);
    }
}
