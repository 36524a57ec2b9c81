/*
 * Asynchronously gets and sets a string value addressed by domain id, user id, context and key.
 */
using System.Threading.Tasks;

namespace Velletec.MetaService.Client
{
    internal interface IUserConfigurationSource
    {
        Task<string> GetUserConfigurationAsync(string domainId, string userId, string context, string key);

        Task SetUserConfigurationAsync(string domainId, string userId, string context, string key, string value);
    }
}
