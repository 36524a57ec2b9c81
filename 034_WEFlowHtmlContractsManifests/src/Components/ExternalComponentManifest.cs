/*
 * Describes a component that is addressed by an absolute or relative URL rather than by a view URL
 * and view model. For that reason it implements no MVVM contract, but it can still sit in the
 * toolbar and be filtered by role.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace WE.Flow.Html.Contracts.Manifests.Components
{
    /// <summary>
    /// There is no constructor, so every collection, JObject and nested manifest starts null and
    /// every flag starts false.
    /// </summary>
    public class ExternalComponentManifest : IBaseManifest, IToolbarMember, IFilterableComponent
    {
        /// <summary>
        /// A read-only marker that is true for every instance.
        /// </summary>
        public bool IsExternalComponent => true;
        public string Id { get; set; }
        public ToolbarItemManifest ToolbarItem { get; set; }
        public JObject DefaultParameters { get; set; }
        public string Name { get; set; }
        public string AbsoluteUrl { get; set; }
        public string RelativeUrl { get; set; }
        public IEnumerable<string> ModuleRoles { get; set; }
        public GroupMenuManifest GroupMenuItem { get; set; }
        public bool IsFlow3Component { get; set; }
        public string ProductId { get; set; }
        public JObject Payload { get; set; }
        public bool IsFlow3Context { get; set; }
        public bool IncludeCacheBusterAsQueryParam { get; set; }

        public IList<string> Tags { get; set; }
    }
}
