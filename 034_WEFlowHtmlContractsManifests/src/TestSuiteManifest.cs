/*
 * A named test suite whose test list starts empty, so callers can add to it directly.
 */
using System.Collections.Generic;

namespace WE.Flow.Html.Contracts.Manifests
{
    public class TestSuiteManifest
    {
        public TestSuiteManifest()
        {
            Tests = new List<string>();
        }

        public string Name { get; set; }

        public IList<string> Tests { get; set; }
    }
}
