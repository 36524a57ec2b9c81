/*
 * Per-connection states 0 to 4; unlike the pool enum, Disconnected is zero, the default value.
 */
namespace Velletec.MemoryCache.Client.Pool {
    internal enum ConnectionStatus {
        Disconnected = 0,
        Connecting = 1,
        Failure = 2,
        Busy = 3,
        Free = 4,
    }
}
