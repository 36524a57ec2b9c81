using System.Text.Json.Serialization;

namespace Cosmos.Api.Models;

/// <summary>
/// A claim as the claims APIs send it (<c>GET api/v1/claims</c>), in the camel-case names an
/// ASP.NET Core API writes. Type and value are required by <see cref="System.Security.Claims.Claim"/>;
/// the other members may be null and then take the claim's defaults.
/// </summary>
public class ClaimDto
{
    [JsonPropertyName("type")]
    public string? Type { get; set; }

    [JsonPropertyName("value")]
    public string? Value { get; set; }

    [JsonPropertyName("valueType")]
    public string? ValueType { get; set; }

    [JsonPropertyName("issuer")]
    public string? Issuer { get; set; }

    [JsonPropertyName("originalIssuer")]
    public string? OriginalIssuer { get; set; }
}
