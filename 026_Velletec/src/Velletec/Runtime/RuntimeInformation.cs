/*
 * Supplies runtime contexts, either from a given sequence or by parsing the comma-separated
 * DeployRoles configuration value. The configuration constructor chains to the sequence
 * constructor, so both keep one sequence, and GetRuntimeContexts returns it unchanged.
 */
using Microsoft.Extensions.Configuration;
using Velletec.Runtime.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletec.Runtime
{
    internal class RuntimeInformation : IRuntimeInformation
    {
        private readonly IEnumerable<RuntimeContext> _runtimeContexts;

        public RuntimeInformation(IConfiguration configuration)
          : this(GetRuntimeContexts(configuration))
        {
        }

        public RuntimeInformation(IEnumerable<RuntimeContext> contexts)
        {
            _runtimeContexts = contexts ?? Enumerable.Empty<RuntimeContext>();
        }

        public IEnumerable<RuntimeContext> GetRuntimeContexts()
        {
            return _runtimeContexts;
        }

        private static IEnumerable<RuntimeContext> GetRuntimeContexts(IConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            return Parse(configuration["DeployRoles"]);
        }

        private static IEnumerable<RuntimeContext> Parse(string values)
        {
            // Example: "a,, ,b" splits into "a", " " and "b", and the whitespace entry is dropped,
            // leaving two contexts. Entries are not trimmed. The query is deferred, so Create runs
            // on every enumeration.
            return (values ?? string.Empty)
              .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
              .Where(x => !string.IsNullOrWhiteSpace(x))
              .Select(RuntimeContext.Create);
        }
    }
}
