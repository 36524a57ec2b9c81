using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Cosmos.Api.Client.ResourceAgent;

/// <summary>
/// A claim as the resource agent sends it
/// </summary>
public class ResourceAgentClaimDto
{

    /// <summary>
    /// Claim type, e.g. http://schemas.zaltaria.net/2013/03/identity/claims/personid
    /// </summary>
    [JsonProperty(PropertyName = "claimType")]
    [JsonPropertyName("claimType")]
    public string ClaimType { get; set; }

    /// <summary>
    /// Claim value
    /// </summary>
    [JsonProperty(PropertyName = "value")]
    [JsonPropertyName("value")]
    public string Value { get; set; }
}
