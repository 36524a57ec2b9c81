using Newtonsoft.Json;
using System;
using System.Text.Json.Serialization;

namespace Cosmos.Api.Client.ResourceAgent;

/// <summary>
/// Collection of file info details
/// </summary>
public class ResourceAgentFileInfoDto
{

    /// <summary>
    /// Path of the file, relative to the root folder
    /// </summary>
    [JsonProperty(PropertyName = "relativeFilePath")]
    [JsonPropertyName("relativeFilePath")]
    public string RelativeFilePath { get; set; }

    /// <summary>
    /// Name of the file without path and extension
    /// </summary>
    [JsonProperty(PropertyName = "name")]
    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// Extension of the file, including the leading dot
    /// </summary>
    [JsonProperty(PropertyName = "extension")]
    [JsonPropertyName("extension")]
    public string Extension { get; set; }

    /// <summary>
    /// Size of the file in bytes
    /// </summary>
    [JsonProperty(PropertyName = "length")]
    [JsonPropertyName("length")]
    public long Length { get; set; }

    /// <summary>
    /// Creation time of the file
    /// </summary>
    [JsonProperty(PropertyName = "creationTime")]
    [JsonPropertyName("creationTime")]
    public DateTime CreationTime { get; set; }

    /// <summary>
    /// Last write time of the file in UTC timezone
    /// </summary>
    [JsonProperty(PropertyName = "lastWriteTimeUtc")]
    [JsonPropertyName("lastWriteTimeUtc")]
    public DateTime LastWriteTimeUtc { get; set; }
}
