/*
 * Members every component manifest shares; WebModuleManifest.RemoveManifests filters all seven
 * manifest lists through this interface.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace WE.Flow.Html.Contracts.Manifests
{
    public interface IBaseManifest
    {
        string Id { get; set; }
        string Name { get; set; }
        JObject DefaultParameters { get; set; }

        IList<string> Tags { get; set; }
    }
}
