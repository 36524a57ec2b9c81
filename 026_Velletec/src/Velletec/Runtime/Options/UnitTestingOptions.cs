/*
 * Editable unit-testing settings. Callers change the list through RuntimeContexts, and the
 * explicit interface member hands that same list to the factory as IEnumerable.
 */
using Velletec.Runtime.Abstractions;
using System.Collections.Generic;

namespace Velletec.Runtime.Options
{
    public class UnitTestingOptions : IUnitTestingOptions
    {
        public bool Enabled { get; set; }

        IEnumerable<RuntimeContext> IUnitTestingOptions.RuntimeContexts
        {
            get
            {
                return RuntimeContexts;
            }
        }

        public IList<RuntimeContext> RuntimeContexts { get; } = new List<RuntimeContext>();
    }
}
