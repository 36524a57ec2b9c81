/*
 * Pairs a key with a script path; only a two-argument constructor exists.
 */
namespace WE.Flow.Html.Contracts.Manifests
{
    public class ScriptPathConfig
    {
        public ScriptPathConfig(string key, string path)
        {
            Key = key;
            Path = path;
        }

        public string Key { get; set; }
        public string Path { get; set; }
    }
}
