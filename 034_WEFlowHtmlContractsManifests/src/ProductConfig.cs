/*
 * Product settings: name, description, impersonation and payload strings, plus a HideChange flag.
 */
namespace WE.Flow.Html.Contracts.Manifests
{
    public class ProductConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Impersonation { get; set; }
        public string Payload { get; set; }
        public bool HideChange { get; set; }
    }
}
