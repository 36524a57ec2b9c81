/*
 * Works out which configuration domain each HTTP request belongs to by trying sources in a fixed
 * order: user claims, an injected id provider, claims inside a bearer JWT, the query string, a
 * header, a cookie and finally the subdomain of the request host. Each source is switched on by
 * its own option flag and returns null to hand over to the next. An id that is found is checked
 * with the configuration manager. A known domain is stored on the accessor and in
 * HttpContext.Items before the next middleware runs. A missing id (when one is required) or an
 * unknown id raises an event that may stop the request, and otherwise throws.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Http.Options;

namespace Velletec.MetaService.Client.Http
{
    /// <summary>
    /// Middleware that attempts to establish the current configuration domain
    /// for a request.
    /// </summary>
    public class ConfigurationDomainMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly IConfigurationManager _configurationManager;
        private readonly IConfigurationDomainAccessor _domainAccessor;
        private readonly IConfigurationDomainIdProvider _domainIdProvider;
        private readonly ConfigurationDomainOptions _options;


        public ConfigurationDomainMiddleware(RequestDelegate next,
            IConfigurationManager configurationManager,
            IConfigurationDomainAccessor domainAccessor,
            IConfigurationDomainIdProvider domainIdProvider,
            IOptions<ConfigurationDomainOptions>? options = null)
        {
            ArgumentNullException.ThrowIfNull(next);
            ArgumentNullException.ThrowIfNull(configurationManager);
            _next = next;
            _configurationManager = configurationManager;
            // A null accessor or id provider is replaced by a shared null-object instance, so
            // later calls need no null checks. Only next and configurationManager are rejected
            // when null.
            _domainAccessor = domainAccessor ?? NullConfigurationDomainAccessor.Instance;
            _domainIdProvider = domainIdProvider ?? NullConfigurationDomainIdProvider.Instance;
            // Without registered options a default instance is used, so every flag and name takes
            // its default value.
            _options = options?.Value ?? new();
        }


        public async Task InvokeAsync(HttpContext context)
        {
            // The first non-null result wins, so this order sets the priority between sources.
            // Because ?? short-circuits, the host-name lookup, the only source that awaits, runs
            // only when every earlier source gave null.
            var domainId = GetDomainIdFromClaimsOrNull(context)
                ?? GetDomainIdFromDomainIdProviderOrNull()
                ?? GetDomainIdFromJwtOrNull(context)
                ?? GetDomainIdFromQueryStringOrNull(context)
                ?? GetDomainIdFromHeaderOrNull(context)
                ?? GetDomainIdFromCookieOrNull(context)
                ?? await GetDomainIdFromHostNameOrNullAsync(context);
            // Every source returns either null or a non-empty string, so this branch means that no
            // source produced an id.
            if (string.IsNullOrEmpty(domainId))
            {
                if (_options.RequiresDomain)
                {
                    var eventContext = new ConfigurationDomainContext(context, null);
                    await _options.Events.ConfigurationDomainMissing(eventContext);
                    // A handled event ends the request without calling the next middleware, so the
                    // handler must write the response itself.
                    if (eventContext.Handled)
                    {
                        return;
                    }
                    throw new ConfigurationDomainException("No configuration domain was found in the HTTP request.");
                }
                await _next(context).ConfigureAwait(false);
                return;
            }
            // Ids from claims, headers, query string and cookies reach this point unchecked; this
            // lookup is what rejects unknown values. A host-derived id has already been looked up
            // once and is looked up again here.
            var (success, domain) = await _configurationManager.TryGetDomainAsync(domainId).ConfigureAwait(false);
            if (!success)
            {
                var eventContext = new ConfigurationDomainContext(context, domainId);
                await _options.Events.InvalidConfigurationDomain(eventContext);
                if (eventContext.Handled)
                {
                    return;
                }
                throw new InvalidConfigurationDomainException("Invalid configuration domain in the HTTP request.", domainId);
            }
            // The cookie is written only after the id has proved valid, so an unknown id is never
            // persisted.
            if (_options.SetDomainCookie)
            {
                SetDomainCookieIfNeeded(context, domainId);
            }
            // Both stores are filled before the next middleware runs, so downstream code can read
            // the domain from either one.
            _domainAccessor.Domain = domain;
            context.Items[_options.DomainContextKey] = domain;
            await _next(context).ConfigureAwait(false);
        }


        private void SetDomainCookieIfNeeded(HttpContext context, string value)
        {
            SetCookieIfNeeded(context, _options.DomainIdCookieName, value, _options.ConfigureDomainCookieOptions);
        }


        private static void SetCookieIfNeeded(HttpContext context, string key, string value, Action<HttpContext, CookieOptions>? configure = null)
        {
            // The Set-Cookie header is skipped when the request already carries the same value.
            // The comparison is ordinal and case-sensitive: a cookie "acme" with the id "Acme" is
            // rewritten.
            var existingValue = context.Request.Cookies[key];
            if (!string.IsNullOrEmpty(existingValue)
                && existingValue == value)
            {
                return;
            }
            var options = new CookieOptions();
            // The callback receives the context, so cookie settings can differ from request to
            // request.
            configure?.Invoke(context, options);
            context.Response.Cookies.Append(key, value, options);
        }


        private string? GetDomainIdFromClaimsOrNull(HttpContext context)
        {
            if (!_options.TryGetDomainIdFromClaims)
            {
                return null;
            }
            // Claim types are tried in their configured order, and the first non-empty value is
            // returned.
            foreach (var claimType in _options.DomainIdClaimTypes)
            {
                if (TryGetClaimValue(context, claimType, out var claimValue))
                {
                    return claimValue;
                }
            }
            return null;
        }


        private async Task<string?> GetDomainIdFromHostNameOrNullAsync(HttpContext context)
        {
            if (!_options.TryGetDomainIdFromHostName)
            {
                return null;
            }
            // Host.Host leaves out the port, so "acme.example.com:8080" is compared as
            // "acme.example.com".
            var requestHostName = context.Request.Host.Host;
            if (string.IsNullOrEmpty(requestHostName))
            {
                return null;
            }
            var configurationReader = await _configurationManager.GetSystemReaderAsync();
            var (hasDomainHostName, domainHostName) = await configurationReader.TryGetStringAsync("Common.Environment.DomainHostName");
            // The base host name comes from system configuration. Without one, this source is
            // skipped.
            if (string.IsNullOrEmpty(domainHostName))
            {
                return null;
            }
            // Example: the host "Acme.eu.example.com" with the base "example.com" passes this
            // case-insensitive suffix test.
            if (!requestHostName.EndsWith(
                domainHostName,
                StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // Continuing the example, dropping the last 11 characters leaves "Acme.eu.", and
            // trimming and lowering give "acme.eu". A host equal to the base leaves "".
            var subDomainName = requestHostName[..^domainHostName.Length]
                .TrimEnd('.')
                .ToLower();
            // Only the leftmost label is used, so "acme.eu" yields "acme". An empty remainder
            // yields "", which GetValueOrNull later turns into null.
            var domainId = subDomainName.Split('.').FirstOrDefault();
            // The check happens here so that an unknown subdomain counts as no id at all. It then
            // takes the missing-domain path instead of throwing the invalid-domain exception.
            var (domainFound, _) = await _configurationManager.TryGetDomainAsync(domainId).ConfigureAwait(false);
            if (!domainFound)
            {
                return null;
            }
            return GetValueOrNull(domainId);
        }


        private static bool TryGetClaimValue(HttpContext context, string claimType, out string? value)
        {
            // Only the first claim of the type counts, and an empty value is treated as absent.
            value = context.User.FindFirst(claimType)?.Value;
            return !string.IsNullOrEmpty(value);
        }


        private string? GetDomainIdFromCookieOrNull(HttpContext context)
        {
            if (!_options.TryGetDomainIdFromCookie
                || !TryGetCookieValue(context, _options.DomainIdCookieName, out var value))
            {
                return null;
            }
            return value;
        }


        private static bool TryGetCookieValue(HttpContext context, string key, out string? value)
        {
            value = context.Request.Cookies[key];
            return !string.IsNullOrEmpty(value);
        }


        private string? GetDomainIdFromDomainIdProviderOrNull()
        {
            if (!_options.TryGetDomainIdFromDomainIdProvider)
            {
                return null;
            }
            // The returned bool is not used; only whether the out value is empty decides the
            // result.
            _domainIdProvider.TryGet(out var value);
            return GetValueOrNull(value);
        }


        private string? GetDomainIdFromHeaderOrNull(HttpContext context)
        {
            if (!_options.TryGetDomainIdFromHeader
                || !TryGetHeaderValue(context, _options.DomainIdHeaderName, out var value))
            {
                return null;
            }
            return value;
        }


        private static bool TryGetHeaderValue(HttpContext context, string key, out string? value)
        {
            // Converting StringValues to string joins repeated header values with commas. A
            // missing header gives null.
            value = context.Request.Headers[key];
            return !string.IsNullOrEmpty(value);
        }


        private string? GetDomainIdFromJwtOrNull(HttpContext context)
        {
            if (!_options.TryGetDomainIdFromJwt)
            {
                return null;
            }
            var hasAuthorization = TryGetHeaderValue(context, HeaderNames.Authorization, out var authorization);
            if (!hasAuthorization)
            {
                return null;
            }
            // The scheme is matched case-insensitively, and the 7-character prefix is cut off
            // before trimming.
            if (!authorization!.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var token = authorization["Bearer ".Length..].Trim();
            var tokenHandler = new JwtSecurityTokenHandler();
            // Opaque tokens and other text that is not a JWT give null here instead of an
            // exception from ReadJwtToken.
            if (!tokenHandler.CanReadToken(token))
            {
                return null;
            }
            var claims = (tokenHandler.ReadJwtToken(token).Claims ?? Array.Empty<Claim>()).ToList();
            foreach (var jwtClaimType in _options.DomainIdJwtClaimTypes)
            {
                // Claim types are matched case-insensitively, and the configured order decides
                // which one wins.
                var value = claims.FirstOrDefault(x => EqualsIgnoreCase(x.Type, jwtClaimType))?.Value;
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            return null;
        }


        private string? GetDomainIdFromQueryStringOrNull(HttpContext context)
        {
            if (!_options.TryGetDomainIdFromQueryString
                || !TryGetQueryStringValue(context, _options.DomainIdQueryStringName, out var value))
            {
                return null;
            }
            return value;
        }


        private static bool TryGetQueryStringValue(HttpContext context, string key, out string? value)
        {
            // As with headers, a repeated query key turns into one comma-joined string.
            value = context.Request.Query[key];
            return !string.IsNullOrEmpty(value);
        }


        private static bool EqualsIgnoreCase(string? a, string? b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }


        private static string? GetValueOrNull(string? value)
        {
            // Turns an empty string into null so that the ?? chain goes on to the next source.
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
