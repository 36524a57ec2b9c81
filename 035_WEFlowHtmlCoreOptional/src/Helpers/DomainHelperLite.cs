/*
 * Works out which configuration domain a request belongs to and looks it up through the
 * configuration manager. The id comes from the metadomain cookie when that holds a value,
 * otherwise from the domain query parameter. Lookups give null or false when no id or domain is
 * found.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Velletec.MetaService.Client.Abstractions;
using System.Threading.Tasks;

namespace WE.Flow.Html.Core.Optional.Helpers
{
    internal static class DomainHelperLite
    {
        public static string? GetDomainId(HttpRequest request)
        {
            if (request.Cookies.TryGetValue("metadomain", out var domainId) && !string.IsNullOrEmpty(domainId))
            {
                return domainId;
            }

            if (request.Query.TryGetValue("domain", out StringValues value))
            {
                // StringValues is a sequence of strings: with no values, DefaultIfEmpty yields one
                // null, so the result is null; otherwise it is the first value, which is empty for
                // ?domain=.
                return value.DefaultIfEmpty().FirstOrDefault();
            }

            return null;
        }

        public static async Task<IConfigurationDomain?> GetDomainAsync(HttpRequest request, IConfigurationManager configurationManager)
        {
            var domainId = GetDomainId(request);
            if (string.IsNullOrEmpty(domainId))
            {
                return null;
            }

            var (success, domain) = await configurationManager.TryGetDomainAsync(domainId);

            if (success)
            {
                return domain;
            }

            return null;
        }

        public static bool IsValidDomain(string domainId, IConfigurationManager configurationManager)
        {
            return configurationManager.TryGetDomain(domainId, out var domain) && domain != null;
        }
    }
}
