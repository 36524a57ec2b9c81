namespace Cosmos.Authentication.OpenIdConnect;

/// <summary>
/// The authority and the client credentials this application signs users in with.
/// </summary>
internal class OpenIdConnectClientDetails
{
    /// <summary>
    /// The identity provider's base address, without a trailing slash.
    /// </summary>
    public string Authority { get; set; } = string.Empty;

    public string Id { get; set; } = string.Empty;

    public string Secret { get; set; } = string.Empty;
}
