/*
 * Describes a side tab with base, MVVM and role-filter members. It has no form-validation
 * contract, yet it carries the UseValidationV3 flag.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace WE.Flow.Html.Contracts.Manifests.Components
{
    public class SideTabManifest : IBaseManifest, IMvvmManifest, IFilterableComponent
    {
        public SideTabManifest()
        {
            ReuseInstance = true;
        }


        public bool IsSideTab => true;
        public string Id { get; set; }
        public string Name { get; set; }
        public JObject DefaultParameters { get; set; }
        public string ViewUrl { get; set; }
        public string Namespace { get; set; }
        public string ViewModelId { get; set; }
        public bool ReuseInstance { get; set; }

        /// <summary>
        /// Marked obsolete and never initialized, so it stays null unless assigned. The other MVVM
        /// manifests start with an empty list instead.
        /// </summary>
        [System.Obsolete]
        public IEnumerable<string> CssUrls { get; set; }
        public IEnumerable<string> ModuleRoles { get; set; }
        public bool UseValidationV3 { get; set; }
        public IList<string> Tags { get; set; }
    }
}
