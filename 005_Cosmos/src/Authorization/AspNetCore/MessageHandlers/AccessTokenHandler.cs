/*
 * Before forwarding each outgoing HTTP request, looks for an access token tied to the current
 * incoming request and, if one is found, sets it as a Bearer Authorization header. The token comes
 * first from an IAccessTokenAccessor resolved from the request's services, then from the
 * authentication service's stored "access_token". Without a current HttpContext or a non-empty
 * token, the request is sent unchanged.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http.Headers;

namespace Cosmos.Authorization.AspNetCore.MessageHandlers;

/// <summary>
/// 为传出的 HTTP 请求附加访问令牌的消息处理程序
/// </summary>
public class AccessTokenHandler : DelegatingHandler
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    /// <summary>
    /// 创建 <see cref="AccessTokenHandler"/> 的新实例
    /// </summary>
    /// <param name="httpContextAccessor"></param>
    public AccessTokenHandler(IHttpContextAccessor httpContextAccessor)
    {
        ArgumentNullException.ThrowIfNull(httpContextAccessor);
        _httpContextAccessor = httpContextAccessor;
    }

    /// <inheritdoc/>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var (hasToken, accessToken) = await TryGetAccessToken();
        if (hasToken)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }

        return await base.SendAsync(request, cancellationToken);
    }

    private async Task<(bool HasToken, string? AccessToken)> TryGetAccessToken()
    {
        // With no incoming request in progress there is no context to read a token from, so no
        // header is added.
        if (_httpContextAccessor.HttpContext is not HttpContext httpContext)
        {
            return (false, null);
        }
        var tokenAccessor = httpContext.RequestServices.GetService<IAccessTokenAccessor>();
        var accessToken = tokenAccessor?.AccessToken;
        if (!string.IsNullOrEmpty(accessToken))
        {
            return (true, accessToken);
        }

        var authenticationService = httpContext.RequestServices.GetService<IAuthenticationService>();
        if (authenticationService == null)
        {
            return (false, null);
        }
        // When the default authenticate scheme, or the default scheme if that is unset, is
        // "Bearer", the lookup ends here and no header is added.
        if (authenticationService is AuthenticationService defaultAuthenticationService
            && (defaultAuthenticationService.Options?.DefaultAuthenticateScheme ?? defaultAuthenticationService.Options?.DefaultScheme) == "Bearer")
        {
            return (false, null);
        }

        // A null or empty result is reported as no token.
        accessToken = await authenticationService.GetTokenAsync(httpContext, "access_token");

        return (!string.IsNullOrEmpty(accessToken), accessToken);
    }
}
