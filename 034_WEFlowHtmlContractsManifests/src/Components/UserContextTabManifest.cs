/*
 * Describes a user context tab with base, MVVM and form-validation members, plus an icon and an
 * order.
 */
namespace WE.Flow.Html.Contracts.Manifests.Components
{
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;

    public class UserContextTabManifest : IBaseManifest, IMvvmManifest, IFormValidation
    {
        public UserContextTabManifest()
        {
            this.UseFormValidation = true;
            this.CssUrls = new List<string>();
        }

        public bool IsUserContextTab => true;

        public string Id { get; set; }
        public string Name { get; set; }
        public JObject DefaultParameters { get; set; }

        public string ViewUrl { get; set; }

        public string Namespace { get; set; }

        public string ViewModelId { get; set; }

        public string Icon { get; set; }
        public IEnumerable<string> CssUrls { get; set; }
        public bool UseFormValidation { get; set; }
        /// <summary>
        /// The getter is fixed at true and the setter discards its value. Instance reuse therefore
        /// cannot be switched off for this kind, even though IMvvmManifest declares the property
        /// writable.
        /// </summary>
        public bool ReuseInstance { get => true; set { } }

        public int Order { get; set; }
        public IList<string> Tags { get; set; }
    }
}
