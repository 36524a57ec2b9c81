/*
 * Wraps one TCP socket to the cache server as a pooled connection. The pool creates it, calls
 * ConnectAsync and then leases it out. Callers use Stream and finish with either Release to return
 * it or Fail to have the pool disconnect it. Stream is set only after a successful connect, and a
 * single lock on the instance covers setting it, Release and Dispose.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using Velletec.MemoryCache.Client.Extensions;

namespace Velletec.MemoryCache.Client.Pool;

internal class TcpCacheConnection(EndPoint endPoint, ConnectionPool owner, ILoggerFactory? loggerFactory = null)
    : ICacheConnection
{
    /// <summary>
    /// NoDelay false leaves Nagle's algorithm on, so small writes may be combined before they are
    /// sent.
    /// </summary>
    private readonly Socket _socket = new(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp)
    {
        NoDelay = false
    };

    private readonly ConnectionPool _owner = owner;
    private readonly ILoggerFactory? _loggerFactory = loggerFactory ?? NullLoggerFactory.Instance;

    public DateTime TimeCreated { get; } = DateTime.UtcNow;
    public DateTime LastUsed { get; private set; }

    public bool Connected => _socket.Connected;
    public string ConnectionId { get; } = CorrelationIdGenerator.GetNextId();
    public EndPoint EndPoint { get; } = endPoint;

    public Stream Stream { get; private set; }

    public void Fail(Exception e)
    {
        _owner.Fail(this, e);
    }

    /// <summary>
    /// Records the time of use, then hands the connection to the pool, which gives it to a waiter
    /// or marks it free.
    /// </summary>
    public void Release()
    {
        lock (this)
        {
            LastUsed = DateTime.UtcNow;
            _owner.Return(this);
        }
    }

    public async Task<bool> ConnectAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Gives up after five seconds. A timeout or caller cancellation lands in the catch,
            // which closes the socket and returns false, and the pool then discards the
            // connection.
            await _socket.ConnectAsync(EndPoint).TimeoutAfter(TimeSpan.FromSeconds(5), cancellationToken);
            Trace.TraceInformation("Connection {0} connected to {1}", ConnectionId, EndPoint);
        }
        catch (Exception e)
        {
            _loggerFactory.CreateLogger<TcpCacheConnection>()
                .LogWarning(e, "Memory Cache client failed to connect to server {0}", EndPoint.ToString());
            try { _socket.Close(); }
            catch { }
            return false;
        }

        lock (this)
        {
            // Writes collect in the buffer until the stream is flushed, so a command has to flush
            // before it reads the reply.
            Stream = new BufferedStream(new NetworkStream(_socket));
        }

        return _socket.Connected;
    }

    public void Dispose()
    {
        lock (this)
            try
            {
                Stream?.Dispose();
                _socket.Dispose();
                Trace.TraceInformation("Connection {0} shut down", ConnectionId);
            }
            catch (Exception e)
            {
                _loggerFactory.CreateLogger<TcpCacheConnection>()
                    .LogWarning("Exception during socket dispose: {0}", e.ToString());
            }
    }
}
