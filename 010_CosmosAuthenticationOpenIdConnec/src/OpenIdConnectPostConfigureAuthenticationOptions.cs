using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.Options;

namespace Cosmos.Authentication.OpenIdConnect;

/// <summary>
/// Makes the "WESECookie" cookie the default scheme and OpenID Connect the default challenge, unless
/// the application chose its own defaults.
/// </summary>
internal class OpenIdConnectPostConfigureAuthenticationOptions : IPostConfigureOptions<AuthenticationOptions>
{
    public void PostConfigure(string? name, AuthenticationOptions options)
    {
        options.DefaultScheme ??= CosmosOpenIdConnectAuthenticationDefaults.CookieAuthenticationScheme;
        options.DefaultChallengeScheme ??= OpenIdConnectDefaults.AuthenticationScheme;
    }
}
