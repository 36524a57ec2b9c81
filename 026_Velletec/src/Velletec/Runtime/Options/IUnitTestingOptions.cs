/*
 * Read-only view of unit-testing settings that RuntimeInformationFactory uses to pick fixed
 * contexts.
 */
using Velletec.Runtime.Abstractions;
using System.Collections.Generic;

namespace Velletec.Runtime.Options
{
    internal interface IUnitTestingOptions
    {
        bool Enabled { get; }

        IEnumerable<RuntimeContext> RuntimeContexts { get; }
    }
}
