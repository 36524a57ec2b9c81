/*
 * Members of a view-backed manifest: view URL, namespace, view model id, instance reuse and style
 * URLs. Six manifest kinds implement it.
 */
using System.Collections.Generic;

namespace WE.Flow.Html.Contracts.Manifests
{
    public interface IMvvmManifest
    {
        string ViewUrl { get; set; }
        string Namespace { get; set; }
        string ViewModelId { get; set; }
        bool ReuseInstance { get; set; }
        IEnumerable<string> CssUrls { get; set; }
    }
}
