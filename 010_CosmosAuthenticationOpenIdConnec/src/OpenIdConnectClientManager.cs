using System.Collections.Concurrent;
using IdentityModel.Client;
using Velletec.MetaService.Client.Abstractions;
using Velletec.Security.Cryptography;

namespace Cosmos.Authentication.OpenIdConnect;

/// <summary>
/// Registers this application (its application key as client id, with a secret made here) at the
/// identity provider named by the meta key <c>mak://IdentityWeb_Public</c>, or updates it there, and
/// keeps the resulting client details per set of scopes. The registration call is authorized by a
/// client-credentials token of the registration client, whose id and Titan-encrypted secret the meta
/// service holds (<c>Platform.IdentityWeb.Clients.RegistrationClient.Id/Secret</c>).
/// </summary>
internal class OpenIdConnectClientManager : IOpenIdConnectClientManager
{
    private const string RegistrationScope = "ClientRegistrationApi";

    private readonly IConfigurationManager _configurationManager;
    private readonly IOpenIdConnectApiClient _openIdConnectApiClient;
    private readonly ConcurrentDictionary<string, Lazy<Task<OpenIdConnectClientDetails>>> _clientDetails = new();

    public OpenIdConnectClientManager(IConfigurationManager configurationManager, IOpenIdConnectApiClient openIdConnectApiClient)
    {
        _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
        _openIdConnectApiClient = openIdConnectApiClient ?? throw new ArgumentNullException(nameof(openIdConnectApiClient));
    }

    /// <inheritdoc />
    public async Task<OpenIdConnectClientDetails> GetOpenIdConnectClientDetailsAsync(IEnumerable<string> scopes)
    {
        ArgumentNullException.ThrowIfNull(scopes);

        var scope = string.Join(" ", scopes.Distinct(StringComparer.Ordinal).OrderBy(s => s, StringComparer.Ordinal));
        var lazy = _clientDetails.GetOrAdd(scope, s => new Lazy<Task<OpenIdConnectClientDetails>>(() => RegisterAsync(s)));

        try
        {
            return await lazy.Value.ConfigureAwait(false);
        }
        catch
        {
            // A failed registration is tried again by the next caller.
            _clientDetails.TryRemove(new KeyValuePair<string, Lazy<Task<OpenIdConnectClientDetails>>>(scope, lazy));
            throw;
        }
    }

    private async Task<OpenIdConnectClientDetails> RegisterAsync(string scope)
    {
        var reader = await _configurationManager.GetSystemReaderAsync().ConfigureAwait(false);
        var authority = (await reader.GetUriAsync("mak://IdentityWeb_Public").ConfigureAwait(false)).ToString().TrimEnd('/');

        var registrationClientId = await reader.GetStringAsync("Platform.IdentityWeb.Clients.RegistrationClient.Id").ConfigureAwait(false);
        var registrationClientSecret = Titan.Decrypt(
            await reader.GetStringAsync("Platform.IdentityWeb.Clients.RegistrationClient.Secret").ConfigureAwait(false));

        var discoveryDocument = await _openIdConnectApiClient.GetDiscoveryDocumentAsync(authority).ConfigureAwait(false);
        var tokenResponse = await _openIdConnectApiClient.RequestClientCredentialsTokenAsync(new ClientCredentialsTokenRequest
        {
            Address = discoveryDocument.TokenEndpoint,
            ClientId = registrationClientId,
            ClientSecret = registrationClientSecret,
            Scope = RegistrationScope
        }).ConfigureAwait(false);

        if (string.IsNullOrEmpty(tokenResponse.AccessToken))
        {
            throw new InvalidOperationException("Failed to retrieve access token for registration client");
        }

        var clientDetails = new OpenIdConnectClientDetails
        {
            Authority = authority,
            Id = _configurationManager.ApplicationKey,
            Secret = RandomStringGenerator.Generate(40)
        };

        var registered = await _openIdConnectApiClient.RegisterOrUpdateOpenIdConnectClientAsync(
            tokenResponse.AccessToken,
            discoveryDocument.RegistrationEndpoint,
            new OpenIdConnectClientRegistrationModel
            {
                ClientId = clientDetails.Id,
                ClientSecret = clientDetails.Secret,
                ClientName = clientDetails.Id,
                GrantTypes = ["authorization_code", "refresh_token"],
                ResponseTypes = ["code"],
                Scope = scope,
                RequirePkce = true
            }).ConfigureAwait(false);

        if (!registered)
        {
            throw new InvalidOperationException($"Failed to register the OpenID Connect client '{clientDetails.Id}' at {authority}");
        }

        return clientDetails;
    }
}
