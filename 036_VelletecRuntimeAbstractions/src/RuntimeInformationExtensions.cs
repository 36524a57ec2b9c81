using System;
using System.Linq;

namespace Velletec.Runtime.Abstractions
{
    public static class RuntimeInformationExtensions
    {
        /// <summary>
        /// Gets the runtime context that security settings (identity provider address, load
        /// balancer headers) are looked up under: the first configured context, or null when
        /// there is none.
        /// </summary>
        public static RuntimeContext? GetSecurityRuntimeContext(this IRuntimeInformation runtimeInformation)
        {
            if (runtimeInformation == null)
            {
                throw new ArgumentNullException(nameof(runtimeInformation));
            }

            return runtimeInformation.GetRuntimeContexts().FirstOrDefault();
        }
    }
}
