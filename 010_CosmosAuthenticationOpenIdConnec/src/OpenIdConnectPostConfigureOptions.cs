/*
 * Sets up the default OpenID Connect scheme and hooks two of its events. PostConfigure adds
 * scopes, fetches client details from the client manager, replaces the claim mappings, and sets
 * the authorization code flow with PKCE. On each redirect to the identity provider, values taken
 * from the query string, cookies, authentication properties or the domain accessor are packed into
 * acr_values. After the token is validated, an identity is built from the access token's claims
 * when one was returned. That identity can be enriched by an optional claims provider, and a
 * session is then ensured for the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

using Cosmos.Authorization;
using Cosmos.Authorization.ClaimsProvider;
using Cosmos.AspNetCore.Http;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;

using Velletec.MetaService.Client.Abstractions;
using Velletec.Security.Authentication.Jwt;

namespace Cosmos.Authentication.OpenIdConnect;

internal class OpenIdConnectPostConfigureOptions : IPostConfigureOptions<OpenIdConnectOptions>
{
    private readonly IOpenIdConnectClientManager _openIdConnectClientManager;
    private readonly IIpServiceSessionManager _ipServiceSessionManager;
    private readonly IConfigurationDomainAccessor _domainAccessor;

    public OpenIdConnectPostConfigureOptions(IOpenIdConnectClientManager openIdConnectClientManager,
                                             IIpServiceSessionManager ipServiceSessionManager,
                                             IConfigurationDomainAccessor domainAccessor)
    {
        ArgumentNullException.ThrowIfNull(openIdConnectClientManager, nameof(openIdConnectClientManager));
        ArgumentNullException.ThrowIfNull(ipServiceSessionManager, nameof(ipServiceSessionManager));
        ArgumentNullException.ThrowIfNull(domainAccessor, nameof(domainAccessor));

        _openIdConnectClientManager = openIdConnectClientManager;
        _ipServiceSessionManager = ipServiceSessionManager;
        _domainAccessor = domainAccessor;
    }

    public void PostConfigure(string? name, OpenIdConnectOptions options)
    {
        // A null name is treated as a match. Every other named scheme is left untouched.
        if (name != null && name != OpenIdConnectDefaults.AuthenticationScheme)
        {
            return;
        }

        //有可能还需要offline_access以达成刷新TOKEN的目的
        options.Scope.Add("profile");
        options.Scope.Add("openid");
        options.Scope.Add("offline_access");
        options.Scope.Add("basic.profile");

        // PostConfigure is synchronous, so the lookup blocks on the task. The client manager
        // receives the scope collection built just above.
        var clientDetails = _openIdConnectClientManager.GetOpenIdConnectClientDetailsAsync(options.Scope).GetAwaiter().GetResult();

        // Without client details there is no authority, id or secret, so configuration stops with
        // an exception instead of producing an unusable scheme.
        if (clientDetails == null)
        {
            throw new InvalidOperationException("OpenIdConnectClientDetails is null");
        }

        // Clearing removes the default claim actions, so only the mapping entries create claims
        // from user-info JSON. Each entry uses its key as the claim type and its value as the JSON
        // key, and a claim is added only when the identity lacks that type.
        options.ClaimActions.Clear();
        foreach (var item in VelletecClaimTypeMapping.OutboundClaimTypeMap)
        {
            options.ClaimActions.MapUniqueJsonKey(item.Key, item.Value);
        }

        options.Authority = clientDetails.Authority;
        // The cookie scheme named in the defaults must be registered, or sign-in after the
        // callback fails.
        options.SignInScheme = CosmosOpenIdConnectAuthenticationDefaults.CookieAuthenticationScheme;
        options.RequireHttpsMetadata = true;
        options.ClientId = clientDetails.Id;
        options.ClientSecret = clientDetails.Secret;
        options.ResponseType = OpenIdConnectResponseType.Code;
        options.UsePkce = true;
        options.SaveTokens = true;
        options.GetClaimsFromUserInfoEndpoint = true;
        // The code comes back on the query string of a top-level GET redirect. The Lax correlation
        // and nonce cookies set below are still sent on that request.
        options.ResponseMode = OpenIdConnectResponseMode.Query;
        // Existing event objects are kept, but these two handlers replace any set earlier.
        options.Events ??= new OpenIdConnectEvents();
        options.Events.OnRedirectToIdentityProvider = OnRedirectToIdentityProvider;
        options.Events.OnTokenValidated = OnTokenValidated;

        options.CorrelationCookie.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Lax;
        options.NonceCookie.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Lax;
    }

    private Task OnRedirectToIdentityProvider(RedirectContext context)
    {
        // The keys added by name are all distinct, so Add cannot throw here. Entries from
        // authentication properties are added later only when their key is absent.
        Dictionary<string, string> acrValues = new();

        if (TryGetDomain(context, out var domain))
        {
            acrValues.Add("tenant", domain);
        }

        if (TryGetActor(context, out var actor))
        {
            acrValues.Add("Actor", actor);
        }

        if (TryGetIdpMethod(context, out var idpMethod))
        {
            acrValues.Add("IDPMethod", idpMethod);
        }

        if (TryGetFederationProfile(context, out var federationProfile))
        {
            acrValues.Add("federationprofile", federationProfile);
        }

        if (TryGetQueryStringValue(context, "artifactforlogon", out var artifact))
        {
            acrValues.Add("artifactforlogon", artifact);
        }

        if (TryGetIdpForce(context, out var idpForce))
        {
            // Forces the provider to ask for credentials again even if it already has a session.
            context.ProtocolMessage.Prompt = "login"; 
            acrValues.Add("idpForce", idpForce);
        }

        // Comparison is case-sensitive. For example, a "domain" property already used as "tenant"
        // is added again as "domain".
        AddAcrValuesFromAuthenticationParameters(context, acrValues);

        // Example: query domain=abc and actor=x give "tenant:abc Actor:x".
        context.ProtocolMessage.AcrValues = string.Join(" ", acrValues.Select(e => e.Key + ":" + e.Value));

        return Task.CompletedTask;
    }

    private async Task OnTokenValidated(TokenValidatedContext context)
    {
        // Only the first identity of the principal is used.
        var currentIdentity = context.Principal?.Identities.FirstOrDefault();

        if (currentIdentity == null)
        {
            return;
        }

        var authorizationClaimsProvider = context.HttpContext.RequestServices.GetService<IAuthorizationClaimsProvider>();

        // The access token's claims are preferred. Without an access token, the identity from the
        // id token is used.
        var accessTokenIdentity = TryGetAccessTokenIdentity(context, currentIdentity, out var claimsIdentityByAccessToken)
            ? claimsIdentityByAccessToken 
            : currentIdentity;

        // The new identity keeps the original authentication type and name/role claim types, so
        // Name and IsInRole still resolve.
        if (authorizationClaimsProvider != null)
        {
            //ID4 的进程，manager service session必须在claims collected 之后创建，否则将导致后续的每个请求都会报服务端错误
            var identity = new ClaimsIdentity(await authorizationClaimsProvider.GetAsync(accessTokenIdentity,
                                                                                         context.Request.GetAuthorizationContext()),
                                              currentIdentity.AuthenticationType,
                                              currentIdentity.NameClaimType,
                                              currentIdentity.RoleClaimType);
            var principal = new ClaimsPrincipal(identity);

            // Replacing the principal means the sign-in cookie carries the provider's claims, not
            // the original ones.
            context.Principal = principal;
            await _ipServiceSessionManager.EnsureSession(identity);
        }
        else
        {
            await _ipServiceSessionManager.EnsureSession(accessTokenIdentity);
        }
    }

    private static bool TryGetAccessTokenIdentity(TokenValidatedContext context,
                                                  ClaimsIdentity currentIdentity,
                                                  [NotNullWhen(true)] out ClaimsIdentity? accessTokenIdentity)
    {
        // An empty or whitespace access token yields false, and the caller falls back to the
        // current identity.
        if (string.IsNullOrWhiteSpace(context.TokenEndpointResponse?.AccessToken))
        {
            accessTokenIdentity = null;
            return false;
        }

        var accessTokenAccessor = context.HttpContext.RequestServices.GetService<IAccessTokenAccessor>();

        if (accessTokenAccessor != null)
        {
            // Stores the raw token in the request's accessor so later services in this request can
            // read it.
            accessTokenAccessor.AccessToken = context.TokenEndpointResponse.AccessToken;
        }

        // The constructor only decodes the token and does not check its signature. A token that is
        // not in JWT form makes it throw, which fails the event.
        var jwt = new JwtSecurityToken(context.TokenEndpointResponse.AccessToken);
        // Only type and value are copied, so issuer and value type of each claim are dropped.
        var claims = jwt.Claims.Select(c => new Claim(c.Type, c.Value)).ToList();
        accessTokenIdentity = new ClaimsIdentity(claims,
                                                  currentIdentity.AuthenticationType,
                                                  currentIdentity.NameClaimType,
                                                  currentIdentity.RoleClaimType);

        return true;
    }

    private bool TryGetDomain(RedirectContext context, [NotNullWhen(true)] out string? domainId)
    {
        // Sources are tried in order, and the first non-empty value wins: query "domain", then
        // cookie "metadomain", then the "domain" property, then the configured domain.
        return TryGetQueryStringValue(context, "domain", out domainId)
            || TryGetCookieValue(context, "metadomain", out domainId)
            || TryGetParameterValue(context, "domain", out domainId)
            || TryGetDomainFromAccessor(out domainId);
    }

    private static bool TryGetActor(RedirectContext context, [NotNullWhen(true)] out string? actor)
    {
        return TryGetQueryStringValue(context, "actor", out actor)
            || TryGetCookieValue(context, "actor", out actor)
            || TryGetParameterValue(context, "actor", out actor);
    }

    private static bool TryGetIdpMethod(RedirectContext context, [NotNullWhen(true)] out string? idpMethod)
    {
        return TryGetQueryStringValue(context, "idpmethod", out idpMethod)
            || TryGetCookieValue(context, "idpmethod", out idpMethod)
            || TryGetParameterValue(context, "idpmethod", out idpMethod);
    }

    private static bool TryGetFederationProfile(RedirectContext context, [NotNullWhen(true)] out string? federationProfile)
    {
        return TryGetQueryStringValue(context, "federationprofile", out federationProfile)
            || TryGetCookieValue(context, "federationprofile", out federationProfile)
            || TryGetParameterValue(context, "federationprofile", out federationProfile);
    }

    private static bool TryGetIdpForce(RedirectContext context, [NotNullWhen(true)] out string? idpForce)
    {
        return TryGetQueryStringValue(context, "idpForce", out idpForce)
            || TryGetCookieValue(context, "idpForce", out idpForce)
            || TryGetParameterValue(context, "idpForce", out idpForce);
    }

    private static bool TryGetQueryStringValue(RedirectContext context, string key, [NotNullWhen(true)] out string? value)
    {
        // A missing key gives null. Several values for one key are joined with commas.
        value = context.HttpContext.Request.Query[key];

        // Here only null or empty is rejected, so a whitespace query value counts as found.
        // Cookies and properties reject whitespace.
        return !string.IsNullOrEmpty(value);
    }

    private static bool TryGetCookieValue(RedirectContext context, string key, [NotNullWhen(true)] out string? value)
    {
        value = context.HttpContext.Request.Cookies[key];

        return !string.IsNullOrWhiteSpace(value);
    }

    private static bool TryGetParameterValue(RedirectContext context, string key, [NotNullWhen(true)] out string? value)
    {
        // Property values are objects, so their ToString result is what gets checked and returned.
        if (context.Properties.Parameters.TryGetValue(key, out var parameterValue) && parameterValue != null)
        {
            value = parameterValue.ToString();

            return !string.IsNullOrWhiteSpace(value);
        }

        value = null;

        return false;
    }

    private bool TryGetDomainFromAccessor([NotNullWhen(true)] out string? domainId)
    {
        // A missing domain leaves the id null and returns false.
        domainId = _domainAccessor.Domain?.DomainId;

        return !string.IsNullOrWhiteSpace(domainId);
    }

    private static void AddAcrValuesFromAuthenticationParameters(RedirectContext context, Dictionary<string, string> acrValues)
    {
        foreach (var p in context.Properties.Parameters)
        {
            if (!acrValues.ContainsKey(p.Key))
            {
                // A null property value becomes an empty string, giving an entry like "key:".
                acrValues.Add(p.Key, p.Value?.ToString() ?? string.Empty);
            }
        }
    }
}
