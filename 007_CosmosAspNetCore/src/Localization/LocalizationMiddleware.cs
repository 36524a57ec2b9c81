/*
 * For each request, this middleware finds a UI culture and sets the current culture and UI culture
 * before it calls the next middleware. The configuration domain comes from the provider, or from
 * the system domain if the provider has none, and that domain's default culture becomes
 * CurrentCulture. Sources are tried in this order: query string, header, cookie, then user
 * configuration. Each source is switched on by an option flag and is accepted only if it names a
 * constructible CultureInfo. A query string culture is also saved to user configuration and the
 * cookie. A header or user configuration culture only refreshes the cookie.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Velletec.MetaService.Client.Abstractions;

namespace Cosmos.AspNetCore.Localization;

internal class LocalizationMiddleware
{
    private const string CookieUiCultureName = "UICulture";
    private const string HeaderUiCultureName = "X-API-UICulture";
    private const string QueryStringUiCultureKey = "uiculture";
    /// <summary>
    /// This has the same text as the cookie name, but it names a user configuration entry, not a
    /// cookie.
    /// </summary>
    private const string UserConfigurationUiCultureKey = UserConfigurationKeys.UiCulture;
    private readonly IConfigurationManager _configurationManager;
    private readonly IConfigurationDomainProvider _domainProvider;
    private readonly RequestDelegate _next;
    private readonly LocalizationMiddlewareOptions _options;

    public LocalizationMiddleware(RequestDelegate next, IConfigurationManager configurationManager,
        IConfigurationDomainProvider domainProvider, IOptions<LocalizationMiddlewareOptions> options)
    {
        _next = next ?? throw new ArgumentNullException(nameof(next));
        _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
        _domainProvider = domainProvider ?? throw new ArgumentNullException(nameof(domainProvider));
        // If the options value is null, a fresh instance is used, and that instance carries the
        // Api defaults.
        _options = options.Value ?? new LocalizationMiddlewareOptions();
    }

    public async Task InvokeAsync(HttpContext context)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));
        
        if (!_domainProvider.TryGet(out IConfigurationDomain? domain))
            domain = await _configurationManager.GetSystemDomainAsync();

        if (TryGetUiCultureFromQueryString(context, out string? uiCultureString))
        {
            await TrySetUiCultureToConfigurationAsync(context, domain, uiCultureString);
            TrySetUiCultureCookie(context, uiCultureString);
        }
        else if (TryGetUiCultureFromHeader(context, out uiCultureString))
        {
            TrySetUiCultureCookie(context, uiCultureString);
        }
        else if (TryGetUiCultureFromCookie(context, out uiCultureString))
        {
        }
        else
        {
            // This branch runs only when no valid query, header or cookie value was found. A hit
            // here is copied into the cookie, so later requests stop at the cookie and skip the
            // configuration lookup.
            UiCultureStringResult uiCultureStringResult =
                await TryGetUiCultureFromUserConfigurationAsync(context, domain);
            if (uiCultureStringResult.Succeeded)
            {
                uiCultureString = uiCultureStringResult.UiCultureString;
                TrySetUiCultureCookie(context, uiCultureString);
            }
        }

        CultureInfo? currentCulture = domain.DefaultCulture;
        // If no source gave a value, uiCultureString stays null and the UI culture falls back to
        // the domain default, so both cultures end up equal.
        CultureInfo currentUiCulture = string.IsNullOrEmpty(uiCultureString)
            ? currentCulture
            : new CultureInfo(uiCultureString);

        // Both values are set before _next runs, so later middleware and endpoints see them.
        CultureInfo.CurrentCulture = currentCulture;
        CultureInfo.CurrentUICulture = currentUiCulture;

        await _next(context);
    }

    private async Task TrySetUiCultureToConfigurationAsync(HttpContext context, IConfigurationDomain domain,
        string uiCultureString)
    {
        // The Api defaults turn this off, so only Web applications save a query string culture.
        if (!_options.SetUiCultureToUserConfiguration)
        {
            return;
        }

        // For the system domain or an anonymous user, this returns NullUserConfiguration.Instance
        // instead of a per-user store.
        var userConfiguration = await GetUserConfigurationAsync(context, domain);
        await userConfiguration.SetAsync(UserConfigurationUiCultureKey, uiCultureString);
    }

    private void TrySetUiCultureCookie(HttpContext context, string uiCultureString)
    {
        if (!_options.SetUiCultureCookie)
        {
            return;
        }

        string? cookieUiCulture = context.Request.Cookies[CookieUiCultureName];

        // The cookie is appended only when the request cookie is missing or different. For
        // example, a request cookie of de-DE with a new value of fr-FR writes the cookie, while
        // equal values write nothing.
        if (string.IsNullOrEmpty(cookieUiCulture) || cookieUiCulture != uiCultureString)
        {
            // The Secure flag follows the request scheme, so a cookie set over HTTPS is marked
            // secure.
            CookieOptions options = new()
            {
                Secure = context.Request.IsHttps
            };
            context.Response.Cookies.Append(CookieUiCultureName, uiCultureString, options);
        }
    }

    private async Task<IUserConfiguration> GetUserConfigurationAsync(HttpContext context, IConfigurationDomain domain)
    {
        string? userId = context.User.Identity?.Name;
        // When the domain is the system domain or there is no user name, no per-user configuration
        // is requested from the manager.
        if (domain.IsSystem() || string.IsNullOrEmpty(userId))
        {
            return NullUserConfiguration.Instance;
        }

        return await _configurationManager.GetUserConfigurationAsync(domain.DomainId, userId);
    }

    private bool TryGetUiCultureFromCookie(HttpContext context,
        [NotNullWhen(true)] out string? uiCultureString)
    {
        if (!_options.TryGetUiCultureFromCookie)
        {
            uiCultureString = null;
            return false;
        }

        uiCultureString = context.Request.Cookies[CookieUiCultureName];

        if (!IsValidCultureName(uiCultureString))
        {
            uiCultureString = null;
            return false;
        }

        return true;
    }

    private bool TryGetUiCultureFromHeader(HttpContext context, [NotNullWhen(true)] out string? uiCultureString)
    {
        if (!_options.TryGetUiCultureFromHeader)
        {
            uiCultureString = null;
            return false;
        }


        // If the header is sent more than once, only its first value is used.
        uiCultureString = context.Request.Headers[HeaderUiCultureName].FirstOrDefault();

        if (!IsValidCultureName(uiCultureString))
        {
            uiCultureString = null;
            return false;
        }

        return true;
    }

    private bool TryGetUiCultureFromQueryString(HttpContext context, 
        [NotNullWhen(true)] out string? uiCultureString)
    {
        if (!_options.TryGetUiCultureFromQueryString)
        {
            uiCultureString = null;
            return false;
        }

        uiCultureString = context.Request.Query[QueryStringUiCultureKey].FirstOrDefault();

        // When the current query lacks the key, the middleware reads the original query string
        // kept by status code re-execution. This lets a re-executed error page keep the culture
        // that the failed URL asked for.
        if (string.IsNullOrEmpty(uiCultureString))
        {
            var httpQueryStringFeature =
                context.Features.Get<Microsoft.AspNetCore.Diagnostics.IStatusCodeReExecuteFeature>();
            var queryString = httpQueryStringFeature?.OriginalQueryString;

            var queryStringCollection = QueryHelpers.ParseQuery(queryString);
            if (queryStringCollection.TryGetValue(QueryStringUiCultureKey, out StringValues uiCultureValues))
            {
                // StringValues.ToString joins repeated keys with commas before the value is
                // validated.
                uiCultureString = uiCultureValues.ToString();
            }
        }

        if (!IsValidCultureName(uiCultureString))
        {
            uiCultureString = null;
            return false;
        }

        return true;
    }

    /// <summary>
    /// A name is valid when CultureInfo construction succeeds. A null or empty name is rejected
    /// before construction, and only CultureNotFoundException is caught.
    /// </summary>
    private static bool IsValidCultureName([NotNullWhen(true)] string? cultureName)
    {
        if (string.IsNullOrEmpty(cultureName))
        {
            return false;
        }

        try
        {
            _ = new CultureInfo(cultureName);
            return true;
        }
        catch (CultureNotFoundException)
        {
            return false;
        }
    }

    private async Task<UiCultureStringResult> TryGetUiCultureFromUserConfigurationAsync(HttpContext context,
        IConfigurationDomain domain)
    {
        if (!_options.TryGetUiCultureFromUserConfiguration)
        {
            return UiCultureStringResult.Failed;
        }

        var userConfiguration = await GetUserConfigurationAsync(context, domain);
        // The stored value is read as a string and checked the same way as the request sources.
        string? uiCultureString = await userConfiguration.GetAsync<string>(UserConfigurationUiCultureKey);
        return IsValidCultureName(uiCultureString)
            ? UiCultureStringResult.From(uiCultureString)
            : UiCultureStringResult.Failed;
    }

    /// <summary>
    /// This carries the culture string out of the async lookup, because async methods cannot have
    /// out parameters. Succeeded means the string is non-empty.
    /// </summary>
    private readonly struct UiCultureStringResult
    {
        [MemberNotNullWhen(true, nameof(UiCultureString))]
        public bool Succeeded => !string.IsNullOrEmpty(UiCultureString);

        /// <summary>
        /// The default value leaves UiCultureString null, so Succeeded is false.
        /// </summary>
        public static readonly UiCultureStringResult Failed = default;
        public string? UiCultureString { get; init; }

        public static UiCultureStringResult From(string? uiCultureString)
            => new UiCultureStringResult() { UiCultureString = uiCultureString };
    }
}
