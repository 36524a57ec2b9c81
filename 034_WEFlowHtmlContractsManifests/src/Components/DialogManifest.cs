/*
 * Describes a dialog with base, MVVM and form-validation members. It has no toolbar item and no
 * module roles, so it is neither a toolbar member nor filterable by role.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace WE.Flow.Html.Contracts.Manifests.Components
{
    public class DialogManifest : IBaseManifest, IMvvmManifest, IFormValidation
    {
        /// <summary>
        /// Starts with validation and instance reuse switched on and an empty style list.
        /// </summary>
        public DialogManifest()
        {
            UseFormValidation = true;
            CssUrls = new List<string>();
            ReuseInstance = true;
        }


        /// <summary>
        /// A constant, read-only marker that is true for every instance.
        /// </summary>
        public bool IsDialog => true;
        public string Id { get; set; }
        public string Name { get; set; }
        public JObject DefaultParameters { get; set; }
        public string ViewUrl { get; set; }
        public string Namespace { get; set; }
        public string ViewModelId { get; set; }
        public bool ReuseInstance { get; set; }
        public string TitleClasses { get; set; }
        public bool UseFormValidation { get; set; }
        public bool UseValidationV3 { get; set; }
        public IEnumerable<string> CssUrls { get; set; }
        public IList<string> Tags { get; set; }
    }
}
