using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Cosmos.Api.Client.ResourceAgent;

/// <summary>
/// Collection of tss configuration key/value pairs
/// </summary>
public class TssConfigurationDto
{

    /// <summary>
    /// Configuration key
    /// </summary>
    [JsonProperty(PropertyName = "key")]
    [JsonPropertyName("key")]
    public string Key { get; set; }

    /// <summary>
    /// Configuration value
    /// </summary>
    [JsonProperty(PropertyName = "value")]
    [JsonPropertyName("value")]
    public string Value { get; set; }
}
