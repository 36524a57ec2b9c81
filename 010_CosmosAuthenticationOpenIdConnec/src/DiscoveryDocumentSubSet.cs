namespace Cosmos.Authentication.OpenIdConnect;

/// <summary>
/// The Identity Service does not support the full OpenID Connect discovery document, so we need to create our own.
/// </summary>
internal class DiscoveryDocumentSubSet
{
    /// <summary>
    /// Only these two endpoints are read from the provider's document.
    /// </summary>
    public string TokenEndpoint { get; set; }
    public string RegistrationEndpoint { get; set; }
}
