using System.Text.Json.Serialization;

namespace Cosmos.Authentication.OpenIdConnect;

/// <summary>
/// The client metadata sent to the identity provider's registration endpoint (OAuth 2.0 dynamic
/// client registration names), registering the client or updating it when the id is known.
/// </summary>
internal class OpenIdConnectClientRegistrationModel
{
    [JsonPropertyName("client_id")]
    public string ClientId { get; set; } = string.Empty;

    [JsonPropertyName("client_secret")]
    public string ClientSecret { get; set; } = string.Empty;

    [JsonPropertyName("client_name")]
    public string ClientName { get; set; } = string.Empty;

    [JsonPropertyName("grant_types")]
    public IList<string> GrantTypes { get; set; } = [];

    [JsonPropertyName("response_types")]
    public IList<string> ResponseTypes { get; set; } = [];

    /// <summary>
    /// The scopes the client may ask for, space separated.
    /// </summary>
    [JsonPropertyName("scope")]
    public string Scope { get; set; } = string.Empty;

    [JsonPropertyName("require_pkce")]
    public bool RequirePkce { get; set; }
}
