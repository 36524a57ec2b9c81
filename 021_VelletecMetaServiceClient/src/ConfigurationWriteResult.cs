/*
 * Holds the per-key and per-item outcomes of a configuration write as two sequences that are never
 * null, plus a shared Empty instance for writes with no results.
 */
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Velletec.MetaService.Client.Abstractions;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace Velletec.MetaService.Client
{
    internal class ConfigurationWriteResult : IConfigurationWriteResult
    {
        /// <summary>
        /// Chains to the public constructor with two empty sequences, and is used only by Empty.
        /// </summary>
        private ConfigurationWriteResult() :this(Enumerable.Empty<IModifiedConfigurationKeyResult>(), Enumerable.Empty<IModifiedConfigurationItemResult>())
        {
            
        }

        public ConfigurationWriteResult(IEnumerable<IModifiedConfigurationKeyResult> modifiedKeyResults, IEnumerable<IModifiedConfigurationItemResult> modifiedItemResults)
        {
            // A null argument becomes an empty sequence, so callers can enumerate both properties
            // without null checks.
            this.ModifiedKeyResults = modifiedKeyResults ?? Enumerable.Empty<IModifiedConfigurationKeyResult>();
            this.ModifiedItemResults = modifiedItemResults ?? Enumerable.Empty<IModifiedConfigurationItemResult>();
        }

        public IEnumerable<IModifiedConfigurationKeyResult> ModifiedKeyResults { get; }
        public IEnumerable<IModifiedConfigurationItemResult> ModifiedItemResults { get; }

        /// <summary>
        /// One shared instance, with both sequences empty.
        /// </summary>
        public static readonly IConfigurationWriteResult Empty = new ConfigurationWriteResult();
    }
}
