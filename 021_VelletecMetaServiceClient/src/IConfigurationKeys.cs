/*
 * A read-only map of configuration keys by string, plus a lookup of the key that belongs to a
 * configuration item.
 */
using Velletec.MetaService.Client.Abstractions;
using System.Collections.Generic;

namespace Velletec.MetaService.Client
{
    internal interface IConfigurationKeys :
        IReadOnlyDictionary<string, IConfigurationKey>
    {
        bool TryGetKey(IConfigurationItem item, out IConfigurationKey key);
    }
}
