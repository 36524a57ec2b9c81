/*
 * Forwards GetRuntimeContexts to a wrapped IRuntimeInformation. Its protected constructor lets
 * only subclasses create it, and they supply the inner instance.
 */
using Velletec.Runtime.Abstractions;
using System;
using System.Collections.Generic;

namespace Velletec.Runtime
{
    internal class RuntimeInformationDecorator : IRuntimeInformation
    {
        private readonly IRuntimeInformation _runtimeInformation;

        protected RuntimeInformationDecorator(IRuntimeInformation runtimeInformation)
        {
            _runtimeInformation = runtimeInformation ?? throw new ArgumentNullException(nameof(runtimeInformation));
        }

        public IEnumerable<RuntimeContext> GetRuntimeContexts()
        {
            return _runtimeInformation.GetRuntimeContexts();
        }
    }
}
