/*
 * Holds the access, identity and refresh tokens and expiry from a token response.
 */
namespace Cosmos.Authentication.OpenIdConnect;

internal class TokenResponseSubSet
{
    public string? AccessToken { get; set; }
    public string? IdentityToken { get; set; }
    public string? RefreshToken { get; set; }
    public int ExpiresIn { get; set; }
}
