/*
 * Describes a component's toolbar entry: tooltip, icon, name, position, target view model, order,
 * new-tab flag and context ids.
 */
namespace WE.Flow.Html.Contracts.Manifests
{
    using System.Collections.Generic;

    public class ToolbarItemManifest
    {

        public ToolbarItemManifest()
        {
            ContextIds = new List<string>();
            // An unset order becomes 999999, which lies between the reserved home value 1 and the
            // maximum of 1000000.
            Order = ManifestConstants.ToolbarItemOrderDefaultValue;
        }

        public string Tooltip { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
        public string Position { get; set; }
        public string Namespace { get; set; }

        public string ViewModelId { get; set; }

        public int Order { get; set; }

        public bool OpenInNewTab { get; set; }

        public IEnumerable<string> ContextIds { get; set; }
    }
}
