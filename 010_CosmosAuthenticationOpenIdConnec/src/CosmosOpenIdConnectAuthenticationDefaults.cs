/*
 * Holds the name of the cookie scheme that completed OpenID Connect sign-ins are written to.
 */
namespace Cosmos.Authentication.OpenIdConnect;

public static class CosmosOpenIdConnectAuthenticationDefaults
{
    public const string CookieAuthenticationScheme = "WESECookie";
}
