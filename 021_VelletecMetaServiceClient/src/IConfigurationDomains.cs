using Velletec.MetaService.Client.Abstractions;
using System.Collections.Generic;

namespace Velletec.MetaService.Client
{
    /// <summary>
    /// Read-only domains, keyed by domain ID (domain ID comparer).
    /// </summary>
    internal interface IConfigurationDomains : IReadOnlyDictionary<string, IConfigurationDomain>
    {
    }
}
