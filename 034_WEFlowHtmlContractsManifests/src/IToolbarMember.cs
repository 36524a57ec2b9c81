/*
 * Toolbar contract whose Id and DefaultParameters coincide with IBaseManifest's properties.
 */
using Newtonsoft.Json.Linq;

namespace WE.Flow.Html.Contracts.Manifests
{
    public interface IToolbarMember
    {
        string Id { get; set; }
        ToolbarItemManifest ToolbarItem { get; set; }
        JObject DefaultParameters { get; set; }
    }
}
