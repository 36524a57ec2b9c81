/*
 * Holds a person id and a name; WebModuleManifest keeps one.
 */
namespace WE.Flow.Html.Contracts.Manifests
{
    public class ImpersonatedUser
    {
        public string PersonId { get; set; }

        public string Name { get; set; }
    }
}
