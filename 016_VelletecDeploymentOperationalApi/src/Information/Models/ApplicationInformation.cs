using Newtonsoft.Json;

using System.Text.Json.Serialization;

namespace Velletec.Deployment.Operational.Api.Information.Models
{
    /// <summary>
    /// What the application reports about itself: its name, product, version, description, the
    /// assemblies it loads and the whitelisted settings.
    /// </summary>
    public class ApplicationInformation
    {
        public ApplicationInformation(string name, string product, string version, string description,
            IEnumerable<AssemblyInfo> assemblies, IEnumerable<AppSetting> appSettings)
        {
            Name = name ?? string.Empty;
            Product = product ?? string.Empty;
            Version = version ?? string.Empty;
            Description = description ?? string.Empty;
            Assemblies = (assemblies ?? Enumerable.Empty<AssemblyInfo>()).ToList();
            AppSettings = (appSettings ?? Enumerable.Empty<AppSetting>()).ToList();
        }

        [JsonProperty(PropertyName = "name")]
        [JsonPropertyName("name")]
        public string Name { get; }

        [JsonProperty(PropertyName = "product")]
        [JsonPropertyName("product")]
        public string Product { get; }

        [JsonProperty(PropertyName = "version")]
        [JsonPropertyName("version")]
        public string Version { get; }

        [JsonProperty(PropertyName = "description")]
        [JsonPropertyName("description")]
        public string Description { get; }

        [JsonProperty(PropertyName = "assemblies")]
        [JsonPropertyName("assemblies")]
        public IReadOnlyList<AssemblyInfo> Assemblies { get; }

        [JsonProperty(PropertyName = "appSettings")]
        [JsonPropertyName("appSettings")]
        public IReadOnlyList<AppSetting> AppSettings { get; }
    }
}
