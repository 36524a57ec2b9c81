/*
 * Keeps between a minimum and a maximum number of connections to one endpoint and leases them to
 * callers. A caller takes the longest-free connection, or else queues a completion source and
 * waits up to the lease timeout. A returned connection goes straight to the first waiter still
 * waiting, or else back onto the free list. A background loop adds a connection when callers wait
 * and none is free, and removes one when many sit idle. Every change to the free list and the
 * status map happens under one lock. After Shutdown cancels its signal, returns, takes, creations
 * and disconnects all do nothing.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

using Velletec.MemoryCache.Client.Extensions;
using Velletec.MemoryCache.Client.Tracing;

namespace Velletec.MemoryCache.Client.Pool;

internal class ConnectionPool : IDisposable
{
    /// <summary>
    /// Callers waiting for a lease, in arrival order. An entry may already be canceled or timed
    /// out, so consumers skip such entries.
    /// </summary>
    private readonly ConcurrentQueue<TaskCompletionSource<ICacheConnection>> _waitingCommands;
    /// <summary>
    /// Guarded by _lock. Returns add to the front and takes remove from the back, so the connection
    /// that has been free longest is handed out next.
    /// </summary>
    private readonly LinkedList<ICacheConnection> _freeConnections;
    /// <summary>
    /// Tracks each connection id through its states. It is Connecting when created, Busy once
    /// connected or taken, and Free while on the free list. The entry is removed on disconnect.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConnectionStatus> _connectionStatus;
    private readonly ConcurrentDictionary<string, ICacheConnection> _allConnections;
    private readonly object _lock = new();
    private readonly string _description;
    private readonly Func<ConnectionPool, ICacheConnection> _connectionFactory;

    /// <summary>
    /// Counts only connections that connected successfully. Connections still connecting, or ones
    /// that failed to connect, are not included.
    /// </summary>
    private int _pooledConnections = 0;

    private readonly int _minPoolSize;
    private readonly int _maxPoolSize;
    private int _leaseTimeout;

    private readonly CancellationTokenSource _shutdownSignal;
    /// <summary>
    /// Pause between ramping steps, so that at most one connection is added or removed per
    /// interval.
    /// </summary>
    private TimeSpan _rampUpInterval = TimeSpan.FromMilliseconds(2000);
    private bool _disposedValue;

    public ConnectionPool(string description, Func<ConnectionPool, ICacheConnection> connectionFactory,
        int minPoolSize, int maxPoolSize, int leaseTimeout)
    {
        // The minimum must lie in 1..max and the maximum in 1..10. For example, min 2 with max 5
        // is accepted, min 0 throws, min 3 with max 2 throws for minPoolSize, and max 11 throws.
        if (minPoolSize < 1 || minPoolSize > maxPoolSize)
            throw new ArgumentOutOfRangeException(nameof(minPoolSize), "The minimum pool size out of range.");
        if (maxPoolSize < 1 || maxPoolSize > 10)
            throw new ArgumentOutOfRangeException(nameof(maxPoolSize), "The maximum pool size out of range.");
        _minPoolSize = minPoolSize;
        _maxPoolSize = maxPoolSize;
        _leaseTimeout = leaseTimeout;

        _waitingCommands = new ConcurrentQueue<TaskCompletionSource<ICacheConnection>>();
        _freeConnections = new LinkedList<ICacheConnection>();
        _allConnections = new ConcurrentDictionary<string, ICacheConnection>();
        _connectionStatus = new ConcurrentDictionary<string, ConnectionStatus>();
        _shutdownSignal = new CancellationTokenSource();

        _description = description;
        _connectionFactory = connectionFactory;
    }

    public ConnectionPoolStatus Status { get; private set; }

    public string Description => _description;

    public bool HasConnections => _pooledConnections > 0;

    internal void SetLeaseTimeout(int timeoutMs)
    {
        _leaseTimeout = timeoutMs;
    }

    internal void SetRampupInterval(int intervalMs)
    {
        _rampUpInterval = TimeSpan.FromMilliseconds(intervalMs);
    }

    public void Start()
    {
        Trace.TraceInformation("Starting connection pool for {0}", _description);

        // Blocks until each initial connect attempt has finished. A failed attempt is discarded
        // and not retried here, which leaves the ramping loop to restore the minimum.
        for (var i = 0; i < _minPoolSize; i++)
            AddConnection(_shutdownSignal.Token).GetAwaiter().GetResult();

        // Started without being awaited, it runs until the shutdown signal is canceled.
        RunRampingThread(_shutdownSignal.Token);
    }

    private async Task RunRampingThread(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                if (ShouldRampUp())
                    await AddConnection(cancellationToken).ConfigureAwait(false);
                else if (ShouldRampDown())
                {
                    var connection = TakeConnection();
                    if (connection != null)
                        Disconnect(connection); // This will remove the connection from the pool
                }

                await Task.Delay(_rampUpInterval, cancellationToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                Trace.TraceInformation("RampupThread cancelled. Shutting down");
            }
            catch (Exception e)
            {
                Trace.TraceError($"Uncaught exception in RunRampupThread for {_description} -> {e}");
            }
        }
    }

    private void ReturnConnection(ICacheConnection connection, ConnectionStatus expectedStatus)
    {
        lock (_lock)
        {
            if (_shutdownSignal.IsCancellationRequested)
                return;

            // The update succeeds only if the id is still registered with the expected status. A
            // connection disconnected in the meantime has no entry, so it is not put back.
            if (!_connectionStatus.TryUpdate(connection.ConnectionId, ConnectionStatus.Free, expectedStatus))
            {
                // This should not happen ...
                Trace.TraceError("You are returning a failed connection!");
                return;
            }

            _freeConnections.AddFirst(connection);

            // Allocated -> free
            MemoryCacheClientEventSource.Log.IncrementFreeConnections();
        }
    }

    private ICacheConnection TakeConnection()
    {
        lock (_lock)
        {
            ICacheConnection connection;
            do
            {
                if (_shutdownSignal.IsCancellationRequested)
                    return null;

                if (_freeConnections.Count == 0)
                    return null;

                // The loop drops entries whose status is no longer Free and tries the next one. On
                // success, the taken connection is marked Busy.
                connection = _freeConnections.Last.Value;
                _freeConnections.RemoveLast();

                // Free->allocated
                MemoryCacheClientEventSource.Log.DecrementFreeConnections();
            } while (!_connectionStatus.TryUpdate(connection.ConnectionId, ConnectionStatus.Busy, ConnectionStatus.Free));

            return connection;
        }
    }

    private bool ShouldRampDown()
    {
        lock (_lock)
        {
            if (_shutdownSignal.IsCancellationRequested)
                return false;

            // Example with 6 pooled, min 2, 4 free and no waiters: 4 > 2 and 4 > 3, so one
            // connection is removed this tick. With 3 free, the second check fails, since 3 > 3 is
            // false.
            return _freeConnections.Count > _minPoolSize && _waitingCommands.IsEmpty &&
                   _freeConnections.Count > _pooledConnections / 2;
        }
    }

    private bool ShouldRampUp()
    {
        lock (_lock)
        {
            if (_shutdownSignal.IsCancellationRequested)
                return false;

            // Always ensure minimum pool size
            if (_pooledConnections < _minPoolSize)
                return true;

            // Only one connection is created at a time, because no new one starts while any entry
            // is still Connecting.
            return _freeConnections.Count == 0 &&
                   !_waitingCommands.IsEmpty &&
                   _pooledConnections < _maxPoolSize &&
                   // make sure we're not already creating one (or failing) 
                   _connectionStatus.All(c => c.Value != ConnectionStatus.Connecting);
        }
    }

    private async Task AddConnection(CancellationToken cancellationToken)
    {
        // Registration happens under the lock, but the connect is awaited outside it, since a lock
        // cannot be held across an await.
        var connection = CreateConnection();
        if (connection != null)
            await StartConnection(connection, cancellationToken)
                .ConfigureAwait(false); // pool lock doesn't come around this call
    }

    private ICacheConnection CreateConnection()
    {
        lock (_lock)
        {
            if (_shutdownSignal.IsCancellationRequested)
                return null;

            if (_pooledConnections < _maxPoolSize)
            {
                var connection = _connectionFactory.Invoke(this);
                _allConnections.TryAdd(connection.ConnectionId, connection);
                _connectionStatus.TryAdd(connection.ConnectionId, ConnectionStatus.Connecting);
                return connection;
            }
        }

        return null;
    }

    private async Task StartConnection(ICacheConnection connection, CancellationToken cancellationToken)
    {
        if (await connection.ConnectAsync(cancellationToken).ConfigureAwait(false))
        {
            MemoryCacheClientEventSource.Log.ClientConnected();

            lock (_lock)
            {
                // Moving to Busy first lets Return, when it finds no waiter, perform the
                // Busy-to-Free update that ReturnConnection expects.
                _connectionStatus.TryUpdate(connection.ConnectionId, ConnectionStatus.Busy,
                    ConnectionStatus.Connecting);
            }

            Interlocked.Increment(ref _pooledConnections);
            Return(connection);
        }
        else
        {
            // Passes false because a connection that failed to connect was never counted in
            // _pooledConnections.
            Disconnect(connection, false);
        }
    }

    public void Fail(ICacheConnection connection, Exception e)
    {
        Trace.TraceError($"Connection {connection.ConnectionId} failed {e}");
        Disconnect(connection);
    }

    public void Return(ICacheConnection connection)
    {
        if (connection == null)
            throw new ArgumentNullException(nameof(connection));

        lock (_lock)
        {
            if (_shutdownSignal.IsCancellationRequested)
                return;

            if (!_allConnections.ContainsKey(connection.ConnectionId))
            {
                Trace.TraceError("Attempt at returning connection " + connection.ConnectionId + " to wrong pool.");
                throw new ApplicationException("Attempt at returning connection to wrong pool.");
            }

            if (!connection.Connected)
            {
                Disconnect(connection);
                return;
            }

            Status = ConnectionPoolStatus.Connected;
        }

        // Connections are handed out outside the lock. TrySetResult fails for a waiter that was
        // canceled or timed out at the same moment, and the next waiter is then tried.
        while (_waitingCommands.TryDequeue(out var taskCompletionSource))
        {
            if (taskCompletionSource.Task.IsCanceled)
                continue;

            if (taskCompletionSource.TrySetResult(connection))
                return;
        }

        ReturnConnection(connection, ConnectionStatus.Busy);
    }

    private void Disconnect(ICacheConnection connection, bool decrementPooledConnections = true)
    {
        lock (_lock)
        {
            if (_shutdownSignal.IsCancellationRequested)
                return;

            // An id that is no longer registered throws, so disconnecting the same connection
            // twice raises ApplicationException.
            if (!_allConnections.TryRemove(connection.ConnectionId, out _))
            {
                Trace.TraceError("Attempt at returning connection to wrong pool.");
                throw new ApplicationException("Attempt at returning connection to wrong pool.");
            }

            _freeConnections.Remove(connection);
            _connectionStatus.TryRemove(connection.ConnectionId, out _);

            if (decrementPooledConnections)
                Interlocked.Decrement(ref _pooledConnections);

            MemoryCacheClientEventSource.Log.ClientDisconnected();

            Trace.TraceInformation("Connection {0} disconnected.", connection.ConnectionId);

            // When the last connection goes, queued waiters fail at once instead of waiting out
            // the lease timeout.
            if (_allConnections.Any() == false)
            {
                Status = ConnectionPoolStatus.Disconnected;

                // wake up all waiting commands in the queue, if any
                while (_waitingCommands.TryDequeue(out var result))
                    result.TrySetException(new ApplicationException("Connection pool " + _description + " unavailable."));
            }
        }

        try
        {
            connection.Dispose();
        }
        catch (Exception e)
        {
            Trace.TraceError($"Failed to dispose connection: {e}");
        }
    }

    public async ValueTask<ICacheConnection> LeaseAsync(CancellationToken cancellationToken = default)
    {
        // Every path in the body returns or throws. This condition therefore only rejects a token
        // that was canceled before the first attempt, and a default token never cancels.
        while (cancellationToken == default || !cancellationToken.IsCancellationRequested)
        {
            var connection = TakeConnection(); // Do NOT close or dispose the connection!
            if (connection == null)
            {
                var tcs =
                    new TaskCompletionSource<ICacheConnection>(TaskCreationOptions.RunContinuationsAsynchronously);
                _waitingCommands.Enqueue(tcs);
                if (cancellationToken != default)
                    cancellationToken.Register(() => tcs.TrySetCanceled());

                // During shutdown, Return no longer hands connections out, so the lease is refused
                // here instead of waiting for one that will never come.
                if (_shutdownSignal.IsCancellationRequested)
                {
                    tcs.TrySetCanceled();
                    throw new OperationCanceledException();
                }

                try
                {
                    // Waits at most _leaseTimeout ms. A timeout and caller cancellation both raise
                    // OperationCanceledException, while a waiter failed by Disconnect raises
                    // ApplicationException.
                    connection = await tcs.Task
                        .TimeoutAfter(TimeSpan.FromMilliseconds(_leaseTimeout), cancellationToken)
                        .ConfigureAwait(false);
                    return connection;
                }
                catch (OperationCanceledException)
                {
                    // If canceling fails because Return has already handed this waiter a
                    // connection, that connection is returned to the caller rather than lost from
                    // the pool.
                    if (!tcs.TrySetCanceled() && tcs.Task.IsCompletedSuccessfully)
                        return await tcs.Task;
                    throw;
                }
            }
            else
                return connection;
        }

        throw new OperationCanceledException(cancellationToken);
    }

    public void Shutdown()
    {
        // Monitor locks are re-entrant, so TakeConnection and Disconnect can acquire _lock again
        // inside this block.
        lock (_lock)
        {
            ICacheConnection connection;
            while ((connection = TakeConnection()) != null)
                Disconnect(connection);

            foreach (var conn in _allConnections)
            {
                try
                {
                    Disconnect(conn.Value);
                }
                catch (Exception e)
                {
                    Trace.TraceError("Error when disposing connection: " + e);
                }
            }

            // The signal is canceled only after the disconnects, because Disconnect does nothing
            // once it is set. From here on, ramping stops and returned connections are ignored.
            _shutdownSignal.Cancel();

            _freeConnections.Clear();
            _allConnections.Clear();
            _connectionStatus.Clear();
        }
    }

    /// <summary>
    /// Only records that disposal happened. It neither shuts the pool down nor closes connections;
    /// Shutdown does those.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            _disposedValue = true;
        }
    }

    // This code added to correctly implement the disposable pattern.
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
        Dispose(true);
    }
}
