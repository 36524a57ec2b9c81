/*
 * The outcome of a flush, split into per-key and per-item results, each carrying a status and a
 * message.
 */
using System.Collections.Generic;

namespace Velletec.MetaService.Client.Abstractions
{
    public interface IConfigurationWriteResult
    {
        IEnumerable<IModifiedConfigurationKeyResult> ModifiedKeyResults { get; }
        IEnumerable<IModifiedConfigurationItemResult> ModifiedItemResults { get; }
    }
}
