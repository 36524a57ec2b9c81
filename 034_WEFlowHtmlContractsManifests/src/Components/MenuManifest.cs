/*
 * Describes a menu component. It implements the same five contracts as ComponentManifest and
 * starts with the same defaults, adding only an auto-start flag and a fixed menu marker.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace WE.Flow.Html.Contracts.Manifests.Components
{
    public class MenuManifest : IBaseManifest, IMvvmManifest, IToolbarMember, IFormValidation, IFilterableComponent
    {
        public MenuManifest()
        {
            UseFormValidation = true;
            CssUrls = new List<string>();
            ReuseInstance = true;
        }


        /// <summary>
        /// Always true and read-only. There is no setter, so a value supplied for it cannot change
        /// it.
        /// </summary>
        public bool IsMenu => true;

        public bool IsAutoStart { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public JObject DefaultParameters { get; set; }
        public ToolbarItemManifest ToolbarItem { get; set; }
        public string ViewUrl { get; set; }
        public string Namespace { get; set; }
        public string ViewModelId { get; set; }
        public bool ReuseInstance { get; set; }
        public bool UseFormValidation { get; set; }
        public bool UseValidationV3 { get; set; }
        public IEnumerable<string> CssUrls { get; set; }
        public IEnumerable<string> ModuleRoles { get; set; }
        public IList<string> Tags { get; set; }
    }
}
