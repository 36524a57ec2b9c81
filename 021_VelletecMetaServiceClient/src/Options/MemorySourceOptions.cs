/*
 * Keeps memory-source domain ids in a mutable list and exposes that same list through the
 * interface as a plain sequence.
 */
using System.Collections.Generic;

namespace Velletec.MetaService.Client.Options;

public class MemorySourceOptions : IMemorySourceOptions
{
    IEnumerable<string> IMemorySourceOptions.DomainIds => DomainIds;

    public IList<string> DomainIds { get; } = new List<string>();
}
