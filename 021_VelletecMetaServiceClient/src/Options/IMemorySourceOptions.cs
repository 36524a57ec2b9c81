/*
 * Exposes a plain enumerable of domain id strings.
 */
using Velletec.MetaService.Client.Options;
using System.Collections.Generic;

namespace Velletec.MetaService.Client.Options
{
    public interface IMemorySourceOptions
    {
        IEnumerable<string> DomainIds { get; }
    }
}
