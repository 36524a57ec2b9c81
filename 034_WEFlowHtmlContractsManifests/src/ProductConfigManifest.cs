/*
 * Per-product manifest: cache buster, a full ComponentManifest for custom options, hide flag,
 * inactive reason and free-form JSON meta configuration.
 */
using Newtonsoft.Json.Linq;
using WE.Flow.Html.Contracts.Manifests.Components;

namespace WE.Flow.Html.Contracts.Manifests
{
    public class ProductConfigManifest
    {
        public string CacheBuster { get; set; }
        public ComponentManifest CustomOptionsComponent { get; set; }
        public bool Hide { get; set; }
        public string InactiveReason { get; set; }
        public JObject MetaConfig { get; set; }
    }
}
