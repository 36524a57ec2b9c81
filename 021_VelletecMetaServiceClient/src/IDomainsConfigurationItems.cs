using System.Collections.Generic;

namespace Velletec.MetaService.Client
{
    /// <summary>
    /// Read-only items per domain, keyed by domain ID (domain ID comparer).
    /// </summary>
    internal interface IDomainsConfigurationItems : IReadOnlyDictionary<string, IConfigurationItems>
    {
    }
}
