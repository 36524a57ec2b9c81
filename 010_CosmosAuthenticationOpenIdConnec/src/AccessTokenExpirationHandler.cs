using System.Globalization;
using IdentityModel.Client;
using Microsoft.AspNetCore.Authentication;

namespace Cosmos.Authentication.OpenIdConnect;

/// <summary>
/// Determines if the access token accessible through the authentication properties
/// is expired and if so, calls the identity provider to get a new access token.
/// The exchange is made using the provided IOpenIdConnectApiClient.
/// </summary>
internal class AccessTokenExpirationHandler
{
    private readonly IOpenIdConnectApiClient _openIdConnectApiClient;
    private readonly OidcConfigurationHelper _configurationHelper;

    public AccessTokenExpirationHandler(IOpenIdConnectApiClient openIdConnectApiClient, OidcConfigurationHelper configurationHelper)
    {
        _openIdConnectApiClient = openIdConnectApiClient;
        _configurationHelper = configurationHelper;
    }

    /// <summary>
    /// Determine if the access token is expiring and, if so, call the identity provider to get a new access token and update the authentication properties.
    /// </summary>
    internal async Task<bool> RenewAccessTokenIfNeeded(AuthenticationProperties properties)
    {
        // Without a parseable "expires_at" token, no renewal is tried and false is returned.
        if (DateTimeOffset.TryParse(properties.GetTokenValue("expires_at"), out var expirationDateTimeOffset))
        {
            // Renews when fewer than five minutes remain. The parsed value is compared as a plain
            // DateTime against UtcNow, so it is expected to be stored in UTC, as written below
            // with the "o" format.
            if (expirationDateTimeOffset.DateTime < DateTime.UtcNow.AddMinutes(5))
            {
                var refreshToken = properties.GetTokenValue("refresh_token");
                if (!string.IsNullOrEmpty(refreshToken))
                {
                    // get the authority and the client details of this application
                    var authority = await _configurationHelper.GetAuthority();
                    // Authority and client details are looked up only when a renewal is actually
                    // needed.
                    var clientDetails = await _configurationHelper.GetOpenIdConnectClientDetails();

                    // exchange the refresh token for a new access token
                    var tokenResponse = await _openIdConnectApiClient.RequestRefreshTokenAsync(new RefreshTokenRequest
                    {
                        Address = authority + "/connect/token",
                        ClientId = clientDetails.Id,
                        ClientSecret = clientDetails.Secret,
                        RefreshToken = refreshToken
                    });

                    // Tokens are replaced only when both an access token and a refresh token come
                    // back. Otherwise the stored tokens are left unchanged and false is returned.
                    if (!string.IsNullOrEmpty(tokenResponse.AccessToken) && !string.IsNullOrEmpty(tokenResponse.RefreshToken))
                    {
                        // update the tokens in the authentication properties
                        properties.UpdateTokenValue("access_token", tokenResponse.AccessToken);
                        properties.UpdateTokenValue("refresh_token", tokenResponse.RefreshToken);
                        // Expiry is calculated from the local clock at the time of the response,
                        // e.g. ExpiresIn 3600 gives now plus one hour.
                        properties.UpdateTokenValue("expires_at", (DateTime.UtcNow.AddSeconds(tokenResponse.ExpiresIn)).ToString("o", CultureInfo.InvariantCulture));

                        return true;
                    }
                }
            }
        }
        return false;
    }
}
