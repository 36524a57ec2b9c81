/*
 * A named role with an id and an enabled flag, listed by WebModuleManifest.
 */
namespace WE.Flow.Html.Contracts.Manifests
{
    public class ModuleRole
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public bool IsEnabled { get; set; }
    }
}
