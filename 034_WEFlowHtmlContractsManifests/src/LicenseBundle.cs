/*
 * Holds one path; WebModuleManifest collects these in LicenseBundles.
 */
namespace WE.Flow.Html.Contracts.Manifests
{
    public class LicenseBundle
    {
        public string Path { get; set; }
    }
}
