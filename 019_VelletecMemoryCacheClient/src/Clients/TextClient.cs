/*
 * Runs each cache operation over one pooled connection. It builds a text command, writes the
 * request to the connection's stream, then reads the reply from the same stream. Get, Set and
 * Delete build their keys with the cache prefix, while the collection listing sends the collection
 * name as given. Any exception marks the connection as failed with the pool and drops the
 * reference before rethrowing. As a result, Dispose returns the connection to the pool only if no
 * operation has failed.
 */
using Velletec.MemoryCache.Client.Pool;
using Velletec.MemoryCache.Client.TextCommands;
using Velletec.MemoryCache.Shared;

namespace Velletec.MemoryCache.Client.Clients;

internal class TextClient : IInternalClient
{
    /// <summary>
    /// Set to null once an operation fails. From then on the pool handles the connection's
    /// teardown, and Dispose no longer returns it.
    /// </summary>
    private ICacheConnection? _cacheConnection;

    private readonly string? _cachePrefix;

    public TextClient(ICacheConnection cacheConnection, string? cachePrefix)
    {
        _cacheConnection = cacheConnection;
        _cachePrefix = cachePrefix;
    }

    public byte[] Get(string key)
    {
        try
        {
            var command = new GetCommand(_cachePrefix, key);
            // The reply is read only after the request has been sent on the same stream. These two
            // steps must stay in this order and must not interleave with another command on this
            // connection.
            command.SendRequest(_cacheConnection!.Stream);
            return command.ParseResponse(_cacheConnection.Stream);
        }
        catch (Exception e)
        {
            // For the TCP connection, Fail makes the pool disconnect and dispose it. Clearing the
            // field stops Dispose from handing that dead connection back to the pool.
            _cacheConnection!.Fail(e);
            _cacheConnection = null;
            throw;
        }
    }

    public async ValueTask<byte[]> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        try
        {
            var command = new GetCommand(_cachePrefix, key);
            await command.SendRequestAsync(_cacheConnection!.Stream, cancellationToken).ConfigureAwait(false);
            return await command.ParseResponseAsync(_cacheConnection.Stream, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _cacheConnection!.Fail(e);
            _cacheConnection = null;
            throw;
        }
    }

    public void Set(string key, byte[] data, long expTime)
    {
        try
        {
            var command = new SetCommand(_cachePrefix, key);
            command.SendRequest(_cacheConnection!.Stream, data, expTime);
            command.ParseResponse(_cacheConnection.Stream);
        }
        catch (Exception e)
        {
            _cacheConnection!.Fail(e);
            _cacheConnection = null;
            throw;
        }
    }

    public async ValueTask SetAsync(string key, byte[] data, long expTime, CancellationToken cancellationToken = default)
    {
        try
        {
            var command = new SetCommand(_cachePrefix, key);
            await command.SendRequestAsync(_cacheConnection!.Stream, data, expTime, cancellationToken).ConfigureAwait(false);
            await command.ParseResponseAsync(_cacheConnection.Stream, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _cacheConnection!.Fail(e);
            _cacheConnection = null;
            throw;
        }
    }

    public void Delete(string key)
    {
        try
        {
            var command = new DeleteCommand(_cachePrefix, key);
            command.SendRequest(_cacheConnection!.Stream);
            command.ParseResponse(_cacheConnection.Stream);
        }
        catch (Exception e)
        {
            _cacheConnection!.Fail(e);
            _cacheConnection = null;
            throw;
        }
    }

    public async ValueTask DeleteAsync(string key, CancellationToken cancellationToken = default)
    {
        try
        {
            var command = new DeleteCommand(_cachePrefix, key);
            await command.SendRequestAsync(_cacheConnection!.Stream, cancellationToken).ConfigureAwait(false);
            await command.ParseResponseAsync(_cacheConnection.Stream, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _cacheConnection!.Fail(e);
            _cacheConnection = null;
            throw;
        }
    }

    public IEnumerable<CacheObject> ListCollection(string collection)
    {
        try
        {
            // Unlike the key commands, this one applies no cache prefix to the collection name.
            var command = new BramezoListCollectionCommand(collection);
            command.SendRequest(_cacheConnection!.Stream);

            // Each returned object carries only its key; its data is empty.
            return command.ParseResponse(_cacheConnection.Stream).Objects;
        }
        catch (Exception e)
        {
            _cacheConnection!.Fail(e);
            _cacheConnection = null;
            throw;
        }
    }

    public async ValueTask<IEnumerable<CacheObject>> ListCollectionAsync(string collection, CancellationToken cancellationToken = default)
    {
        try
        {
            var command = new BramezoListCollectionCommand(collection);
            await command.SendRequestAsync(_cacheConnection!.Stream, cancellationToken).ConfigureAwait(false);

            return (await command.ParseResponseAsync(_cacheConnection.Stream, cancellationToken).ConfigureAwait(false)).Objects;
        }
        catch (Exception e)
        {
            _cacheConnection!.Fail(e);
            _cacheConnection = null;
            throw;
        }
    }

    public void Dispose()
    {
        // Hands the connection back to the pool for reuse. This does nothing after a failed
        // operation, because the field was cleared then.
        _cacheConnection?.Release();
    }
}
