using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.Options;

namespace Cosmos.Authentication.OpenIdConnect;

/// <summary>
/// Gives the authority and the client details of the OpenID Connect sign-in, the same ones the
/// post-configured OpenID Connect options were built with (see <see cref="IOpenIdConnectClientManager"/>).
/// </summary>
internal class OidcConfigurationHelper
{
    private readonly IOpenIdConnectClientManager _openIdConnectClientManager;
    private readonly IOptionsMonitor<OpenIdConnectOptions> _openIdConnectOptions;

    public OidcConfigurationHelper(IOpenIdConnectClientManager openIdConnectClientManager,
        IOptionsMonitor<OpenIdConnectOptions> openIdConnectOptions)
    {
        _openIdConnectClientManager = openIdConnectClientManager ?? throw new ArgumentNullException(nameof(openIdConnectClientManager));
        _openIdConnectOptions = openIdConnectOptions ?? throw new ArgumentNullException(nameof(openIdConnectOptions));
    }

    /// <summary>
    /// The identity provider's base address, without a trailing slash.
    /// </summary>
    public async Task<string> GetAuthority()
    {
        var clientDetails = await GetOpenIdConnectClientDetails().ConfigureAwait(false);
        return clientDetails.Authority.TrimEnd('/');
    }

    /// <summary>
    /// The client details for the scopes of the default OpenID Connect scheme; the manager keeps
    /// them, so this does not register the client again.
    /// </summary>
    public Task<OpenIdConnectClientDetails> GetOpenIdConnectClientDetails()
    {
        var options = _openIdConnectOptions.Get(OpenIdConnectDefaults.AuthenticationScheme);
        return _openIdConnectClientManager.GetOpenIdConnectClientDetailsAsync(options.Scope);
    }
}
