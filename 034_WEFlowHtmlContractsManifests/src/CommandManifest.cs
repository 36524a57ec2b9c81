/*
 * Holds one script path; WebModuleManifest gathers these as CommandScripts.
 */
namespace WE.Flow.Html.Contracts.Manifests
{
    public class CommandManifest
    {

        public string ScriptPath { get; set; }
    }
}
