/*
 * Describes one component as a plain settable data object that combines five contracts: base
 * identity and tags, MVVM view settings, toolbar placement, form validation and role filtering. It
 * also carries display, maximize and navigation flags, plus links to a config item, a group menu
 * entry and a custom group menu entry. The contract members overlap, so one Id and one
 * DefaultParameters property serve both IBaseManifest and IToolbarMember.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace WE.Flow.Html.Contracts.Manifests.Components
{
    public class ComponentManifest : IBaseManifest, IMvvmManifest, IToolbarMember, IFormValidation, IFilterableComponent
    {
        /// <summary>
        /// Only UseFormValidation, ReuseInstance and CssUrls get non-default starting values.
        /// ModuleRoles, Tags, ToolbarItem and every other reference member start null, so code that
        /// reads them needs a null check.
        /// </summary>
        public ComponentManifest()
        {
            UseFormValidation = true;
            CssUrls = new List<string>();
            ReuseInstance = true;
        }


        public string Id { get; set; }
        public string Name { get; set; }
        public ToolbarItemManifest ToolbarItem { get; set; }
        public bool UseDefaultViewModel { get; set; }
        public string ViewUrl { get; set; }
        public string Namespace { get; set; }
        public string ViewModelId { get; set; }
        public bool IsVisibleOnHomeScreen { get; set; }
        public bool HasNoWorkingContext { get; set; }
        public bool ReuseInstance { get; set; }
        public bool UseFormValidation { get; set; }
        public bool UseValidationV3 { get; set; }
        public string MinimizedHeight { get; set; }
        public string MinimizedWidth { get; set; }
        public IEnumerable<string> CssUrls { get; set; }
        public IEnumerable<string> ModuleRoles { get; set; }
        public bool CanMaximize { get; set; }
        public bool UseForSingleComponetMax { get; set; }
        public ConfigItemManifest ConfigItem { get; set; }
        public bool MaximizeToEdge { get; set; }
        public bool UseDynamicBottomNavigationTitle { get; set; }
        public GroupMenuManifest GroupMenuItem { get; set; }
        public CustomGroupMenuManifest CustomGroupMenuItem { get; set; }
        public JObject DefaultParameters { get; set; }

        public IList<string> Tags { get; set; }

        public bool IsEmbedded { get; set; }
        public string Bundle { get; set; }
        public int Order { get; set; }

        public bool DefaultHidden { get; set; }
    }
}
