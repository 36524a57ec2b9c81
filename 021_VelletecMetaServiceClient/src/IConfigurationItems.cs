using Velletec.MetaService.Client.Abstractions;
using System.Collections.Generic;

namespace Velletec.MetaService.Client
{
    /// <summary>
    /// Read-only items of one domain, keyed by item key (meta-key comparer).
    /// </summary>
    internal interface IConfigurationItems : IReadOnlyDictionary<string, IConfigurationItem>
    {
    }
}
