/*
 * Fluent helper that switches on unit-testing mode, puts the given contexts in the list and
 * returns the same options object for chaining.
 */
using Velletec.Runtime.Abstractions;
using System;

namespace Velletec.Runtime.Options
{
    public static class RuntimeInformationOptionsExtensions
    {
        public static RuntimeInformationOptions UseInUnitTesting(this RuntimeInformationOptions options, params RuntimeContext[] contexts)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.UnitTesting.Enabled = true;

            // Clearing first makes a repeated call replace earlier contexts instead of appending
            // to them. A null array leaves the list empty.
            options.UnitTesting.RuntimeContexts.Clear();
            foreach (var context in contexts ?? new RuntimeContext[0])
            {
                options.UnitTesting.RuntimeContexts.Add(context);
            }

            return options;
        }
    }
}
