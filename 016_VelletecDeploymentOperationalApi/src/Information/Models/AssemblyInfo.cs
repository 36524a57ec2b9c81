using Newtonsoft.Json;

using System.Text.Json.Serialization;

namespace Velletec.Deployment.Operational.Api.Information.Models
{
    /// <summary>
    /// Name, version and attribute texts of one loaded assembly.
    /// </summary>
    public class AssemblyInfo
    {
        public AssemblyInfo(string name, string fullName, string version, string description, string product,
            string copyright)
        {
            Name = name ?? string.Empty;
            FullName = fullName ?? string.Empty;
            Version = version ?? string.Empty;
            Description = description ?? string.Empty;
            Product = product ?? string.Empty;
            Copyright = copyright ?? string.Empty;
        }

        [JsonProperty(PropertyName = "name")]
        [JsonPropertyName("name")]
        public string Name { get; }

        [JsonProperty(PropertyName = "fullName")]
        [JsonPropertyName("fullName")]
        public string FullName { get; }

        [JsonProperty(PropertyName = "version")]
        [JsonPropertyName("version")]
        public string Version { get; }

        [JsonProperty(PropertyName = "description")]
        [JsonPropertyName("description")]
        public string Description { get; }

        [JsonProperty(PropertyName = "product")]
        [JsonPropertyName("product")]
        public string Product { get; }

        [JsonProperty(PropertyName = "copyright")]
        [JsonPropertyName("copyright")]
        public string Copyright { get; }
    }
}
