using System.Collections.Generic;

namespace Velletec.Runtime.Abstractions
{
    /// <summary>
    /// Tells in which runtime contexts (deployment roles) this process runs.
    /// </summary>
    public interface IRuntimeInformation
    {
        /// <summary>
        /// Gets the runtime contexts of this process, in the order they were configured.
        /// </summary>
        IEnumerable<RuntimeContext> GetRuntimeContexts();
    }
}
