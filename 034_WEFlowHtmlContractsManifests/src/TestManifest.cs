/*
 * Describes one test: name, source path, compile flag and a PabloIdentifier string.
 */
namespace WE.Flow.Html.Contracts.Manifests
{
    public class TestManifest
    {
        public string Name { get; set; }
        public string SourcePath { get; set; }
        public bool Compile { get; set; }
        public string PabloIdentifier { get; set; }
    }
}
