/*
 * Three pool states, numbered 0 to 2, from connecting through disconnected.
 */
namespace Velletec.MemoryCache.Client.Pool {
    internal enum ConnectionPoolStatus {
        Connecting = 0,
        Connected = 1,
        Disconnected = 2,
    }
}
