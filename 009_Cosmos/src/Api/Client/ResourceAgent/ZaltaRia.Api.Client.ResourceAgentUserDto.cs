using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Cosmos.Api.Client.ResourceAgent;

/// <summary>
/// Collection of user details
/// </summary>
public class ResourceAgentUserDto
{

    /// <summary>
    /// Id
    /// </summary>
    [JsonProperty(PropertyName = "id")]
    [JsonPropertyName("id")]
    public string Id { get; set; }

    /// <summary>
    /// Name of the user
    /// </summary>
    [JsonProperty(PropertyName = "name")]
    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// Description of the user
    /// </summary>
    [JsonProperty(PropertyName = "description")]
    [JsonPropertyName("description")]
    public string Description { get; set; }

    /// <summary>
    /// A time stamp for validity start time
    /// </summary>
    [JsonProperty(PropertyName = "validFrom")]
    [JsonPropertyName("validFrom")]
    public DateTime? ValidFrom { get; set; }

    /// <summary>
    /// A time stamp for validity end time
    /// </summary>
    [JsonProperty(PropertyName = "validTo")]
    [JsonPropertyName("validTo")]
    public DateTime? ValidTo { get; set; }

    /// <summary>
    /// Is the user profile disabled
    /// </summary>
    [JsonProperty(PropertyName = "disabled")]
    [JsonPropertyName("disabled")]
    public bool Disabled { get; set; }

    /// <summary>
    /// HsaId
    /// </summary>
    [JsonProperty(PropertyName = "hsaId")]
    [JsonPropertyName("hsaId")]
    public string HsaId { get; set; }

    /// <summary>
    /// NetworkUserId
    /// </summary>
    [JsonProperty(PropertyName = "networkUserId")]
    [JsonPropertyName("networkUserId")]
    public string NetworkUserId { get; set; }

    /// <summary>
    /// Ssn
    /// </summary>
    [JsonProperty(PropertyName = "ssn")]
    [JsonPropertyName("ssn")]
    public string Ssn { get; set; }

    /// <summary>
    /// VrkId
    /// </summary>
    [JsonProperty(PropertyName = "vrkId")]
    [JsonPropertyName("vrkId")]
    public string VrkId { get; set; }

    /// <summary>
    /// List of TSS logon types
    /// </summary>
    [JsonProperty(PropertyName = "tssLogonType")]
    [JsonPropertyName("tssLogonType")]
    public IEnumerable<ResourceAgentLogOnTypeDto> LogonTypes { get; set; }

    /// <summary>
    /// Password
    /// </summary>
    [JsonProperty(PropertyName = "password")]
    [JsonPropertyName("password")]
    public string Password { get; set; }
}
