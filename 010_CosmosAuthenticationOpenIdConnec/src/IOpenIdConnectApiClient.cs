using System.Threading.Tasks;

using IdentityModel.Client;

namespace Cosmos.Authentication.OpenIdConnect;

/// <summary>
/// Defines the <see cref="IOpenIdConnectApiClient" />
/// </summary>
internal interface IOpenIdConnectApiClient
{
    /// <summary>
    /// The GetDiscoveryDocumentAsync
    /// </summary>
    /// <param name="authority">The authority<see cref="string"/></param>
    /// <returns>The <see cref="Task{DiscoveryDocumentSubSet}"/></returns>
    Task<DiscoveryDocumentSubSet> GetDiscoveryDocumentAsync(string authority);

    /// <summary>
    /// The RequestClientCredentialsTokenAsync
    /// </summary>
    /// <param name="request">The request<see cref="ClientCredentialsTokenRequest"/></param>
    /// <returns>The <see cref="Task{TokenResponseSubSet}"/></returns>
    Task<TokenResponseSubSet> RequestClientCredentialsTokenAsync(ClientCredentialsTokenRequest request);

    /// <summary>
    /// The RegisterOrUpdateOpenIdConnectClientAsync
    /// </summary>
    /// <param name="accessToken">The accessToken<see cref="string"/></param>
    /// <param name="registrationEndpoint">The registrationEndpoint<see cref="string"/></param>
    /// <param name="clientRegistrationModel">The clientRegistrationModel<see cref="OpenIdConnectClientRegistrationModel"/></param>
    /// <returns>The <see cref="Task{bool}"/></returns>
    Task<bool> RegisterOrUpdateOpenIdConnectClientAsync(string accessToken, string registrationEndpoint, OpenIdConnectClientRegistrationModel clientRegistrationModel);

    /// <summary>
    /// The RequestRefreshTokenAsync
    /// </summary>
    /// <param name="request">The request<see cref="RefreshTokenRequest"/></param>
    /// <returns>The <see cref="Task{TokenResponseSubSet}"/></returns>
    Task<TokenResponseSubSet> RequestRefreshTokenAsync(RefreshTokenRequest request);
}
