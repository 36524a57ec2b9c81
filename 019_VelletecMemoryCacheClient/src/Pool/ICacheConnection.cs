/*
 * A disposable connection carrying an id and a Stream; ConnectAsync reports its outcome as a bool,
 * and Fail takes the Exception behind a failure.
 */
namespace Velletec.MemoryCache.Client.Pool {
    internal interface ICacheConnection : IDisposable {
        public string ConnectionId { get; }
        public Stream Stream { get; }

        public bool Connected { get; }
        public Task<bool> ConnectAsync(CancellationToken cancellationToken = default);

        public void Release();
        public void Fail(Exception e);
    }
}
