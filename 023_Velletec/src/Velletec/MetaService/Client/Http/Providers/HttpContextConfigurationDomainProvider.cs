/*
 * Looks up the configuration domain that the middleware stored in the current request's items,
 * using the same default key.
 */
using Microsoft.AspNetCore.Http;
using Velletec.MetaService.Client.Abstractions;
using System;

namespace Velletec.MetaService.Client.Http.Providers
{
    public class HttpContextConfigurationDomainProvider : IConfigurationDomainProvider
    {
        private readonly string _domainContextKey;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public HttpContextConfigurationDomainProvider(
            IHttpContextAccessor httpContextAccessor,
            string domainContextKey = "Velletec.Domain")
        {
            _httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            // A null or empty key falls back to the default, so the lookup key is never empty.
            _domainContextKey = string.IsNullOrEmpty(domainContextKey)
                ? "Velletec.Domain"
                : domainContextKey;
        }

        public bool TryGet(out IConfigurationDomain domain)
        {
            object result = null;

            // Outside a request, HttpContext is null and the lookup is skipped; result stays null
            // and TryGet returns false, as it also does for a stored value of another type.
            _httpContextAccessor.HttpContext?.Items?.TryGetValue(_domainContextKey, out result);

            domain = result as IConfigurationDomain;

            return domain is not null;
        }
    }
}
