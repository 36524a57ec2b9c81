/*
 * Buffers key and item changes through the inherited buffer interfaces, sends them with FlushAsync
 * or TryFlushAsync, and is disposed asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Abstractions
{
    public interface IConfigurationWriter : IBufferedConfigurationKeys, IBufferedConfigurationItems, IBufferedSimpleConfigurationItems, IAsyncDisposable
    {
        Task FlushAsync();
        Task<(bool success, IConfigurationWriteResult result)> TryFlushAsync();
    }
}
