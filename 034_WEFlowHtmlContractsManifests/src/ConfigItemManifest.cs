/*
 * A name and group name pair, referenced by ComponentManifest.ConfigItem.
 */
namespace WE.Flow.Html.Contracts.Manifests
{
    public class ConfigItemManifest
    {
        public string Name { get; set; }
        public string GroupName { get; set; }
    }
}
