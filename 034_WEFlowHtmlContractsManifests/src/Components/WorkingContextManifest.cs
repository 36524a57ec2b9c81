/*
 * Describes a working context with base, MVVM, toolbar and role-filter members. It adds detail and
 * notifications view URLs, a workflow flag and a breadcrumb-reset flag, but has no form-validation
 * contract.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace WE.Flow.Html.Contracts.Manifests.Components
{
    public class WorkingContextManifest : IBaseManifest, IMvvmManifest, IToolbarMember, IFilterableComponent
    {
        /// <summary>
        /// Starts with an empty style list and instance reuse on, while ResetsBreadcrumbs starts
        /// false.
        /// </summary>
        public WorkingContextManifest()
        {
            CssUrls = new List<string>();
            ResetsBreadcrumbs = false;
            ReuseInstance = true;
        }


        public string Id { get; set; }
        public string Name { get; set; }
        public ToolbarItemManifest ToolbarItem { get; set; }
        public JObject DefaultParameters { get; set; }
        public string ViewUrl { get; set; }
        public string Namespace { get; set; }
        public string DetailViewUrl { get; set; }
        public string ViewModelId { get; set; }
        public bool IsWorkflow { get; set; }
        /// <summary>
        /// A read-only marker that is true for every instance.
        /// </summary>
        public bool IsWorkingContext => true;
        public bool ReuseInstance { get; set; }
        public IEnumerable<string> CssUrls { get; set; }
        public IEnumerable<string> ModuleRoles { get; set; }
        public string NotificationsViewUrl { get; set; }
        public bool ResetsBreadcrumbs { get; set; }
        public IList<string> Tags { get; set; }
    }
}
