using System.Net;
using System.Net.Sockets;
using Velletec.MemoryCache.Client.Clients;
using Velletec.MemoryCache.Client.Pool;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Velletec.MemoryCache.Client
{
  /// <summary>
  /// The Connection Manager.
  /// </summary>
  internal class ConnectionManager : IDisposable
  {
    private readonly List<ConnectionPool> _connectionPools;
    private readonly IOptions<VelletecCacheOptions> _options;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IEnvironmentInfo _environmentInfo;
    private IMemoryCache _memoryCache = default!;
    private bool _disposedValue;

    /// <summary>
    /// Builds one started pool per endpoint at construction. With no endpoints, every lease is
    /// served by one local MemoryCache.
    /// </summary>
    public ConnectionManager(IOptions<VelletecCacheOptions> options, IEnvironmentInfo environmentInfo, ILoggerFactory? loggerFactory = null)
    {
      if (options?.Value == null)
      {
        throw new ArgumentNullException(nameof(options));
      }

      _options = options;

      _connectionPools = [];
      _loggerFactory = loggerFactory ?? NullLoggerFactory.Instance;
      _environmentInfo = environmentInfo;
      Initialize(options.Value);
    }

    /// <summary>
    /// Lease a connection for a specific key.
    /// </summary>
    /// <returns>A connection</returns>
    public async ValueTask<IInternalClient?> LeaseConnectionForKeyAsync(string key, List<string> failedPools, CancellationToken token = default)
    {
      if (_options.Value.EndPoints.Count == 0)
      {
        // Every call wraps the same MemoryCache instance, so all keys share it.
        return new InMemoryClient(_memoryCache);
      }

      var pool = GetPoolForKey(key, failedPools);
      if (pool == null)
        return null;

      var connection = await pool.LeaseAsync(token);
      // The pool is recorded as soon as it is leased from. A retry that passes the same list then
      // hashes the key over the remaining pools only.
      failedPools.Add(pool.Description);

      return new TextClient(connection, _options.Value.KeyPrefix!.Value!);
    }

    /// <summary>
    /// Initializes the connection pools based on the configured endpoints.
    /// </summary>
    /// <param name="options">A VelletecCacheOptions instance.</param>
    private void Initialize(VelletecCacheOptions options)
    {
      // Make sure the options has received endpoints that we know how to communicate with.
      if (options.EndPoints == null || !options.EndPoints.Any())
      {
        _loggerFactory.CreateLogger<ConnectionManager>().LogWarning("No matching MemoryCache instances configured for host {Host}. Using local in-memory cache.", _environmentInfo.Fqdn);
        // With SizeLimit set, every entry must carry a Size, or MemoryCache throws on insert.
        _memoryCache = new Microsoft.Extensions.Caching.Memory.MemoryCache(new OptionsWrapper<MemoryCacheOptions>(new MemoryCacheOptions()
        {
          SizeLimit = 1000000
        }));
        return;
      }

      foreach (var endpoint in options.EndPoints)
      {
        EndPoint remoteEndPoint;

        // Parse an IP address.
        if (IPAddress.TryParse(endpoint.Host, out IPAddress? ipAddress))
        {
          remoteEndPoint = new IPEndPoint(ipAddress, endpoint.Port);
        }
        else // Otherwise it's a hostname.
        {
          // Host names resolve to IPv4 addresses only.
          remoteEndPoint = new DnsEndPoint(endpoint.Host, endpoint.Port, AddressFamily.InterNetwork);
        }

        // Create a connection pool with the endpoint's own settings, or the defaults where it has none (0)
        var connectionPool = new Pool.ConnectionPool(remoteEndPoint.ToString(), (p) => new TcpCacheConnection(remoteEndPoint, p, _loggerFactory),
          endpoint.MinPoolSize > 0 ? endpoint.MinPoolSize : options.DefaultMinPoolSize.Value,
          endpoint.MaxPoolSize > 0 ? endpoint.MaxPoolSize : options.DefaultMaxPoolSize.Value,
          endpoint.TimeoutMs > 0 ? endpoint.TimeoutMs : options.DefaultTimeoutMs.Value);

        connectionPool.Start();
        _connectionPools.Add(connectionPool);
      }
    }

    private Pool.ConnectionPool? GetPoolForKey(string key, List<string> failedPools)
    {
      lock (_connectionPools)
      {
        if (_disposedValue)
        {
          throw new ObjectDisposedException(nameof(ConnectionManager), "The connection manager has shut down. Probably because the application is shutting down.");
        }

        if (_connectionPools.Count == 0)
        {
          return null;
        }

        // A lone pool that is not disconnected is returned without checking HasConnections or
        // failedPools.
        if (_connectionPools.Count == 1 && _connectionPools[0].Status != ConnectionPoolStatus.Disconnected)
        {
          return _connectionPools[0];
        }

        var pools = _connectionPools.Where(p => p.Status != ConnectionPoolStatus.Disconnected && p.HasConnections && !failedPools.Contains(p.Description)).ToArray();
        if (pools.Length == 0)
        {
          using (_loggerFactory.CreateLogger<ConnectionManager>().BeginScope(new Dictionary<string, object> { ["Key"] = key }))
          {
            _loggerFactory.CreateLogger<ConnectionManager>().LogWarning("No connection pools available.");
          }

          return null;
        }

        // The prefix is part of the hash, so different prefixes spread the same key differently.
        // The modulus uses only the eligible pools, so keys move when a pool drops out. The
        // remainder stays within ±(Length-1), so Math.Abs cannot overflow.
        var index = Math.Abs(HashKey(_options.Value.KeyPrefix?.ToString() + "_" + key) % pools.Length);
        return pools[index];
      }
    }

    /// <summary>Hash a cache key</summary>
    /// <returns>A hashed key.</returns>
    private static int HashKey(string key)
    {
      // Note: In .NET Core 3.0 and beyon the string.GetHashCode() is not guaranteed to have the same value across app restarts and we need to use the same hashkey for all our consumers.
      int hash = 0;
      // The result must be the same in every process, so this avoids string.GetHashCode. Overflow
      // wraps silently. Example: "ab" gives 97*31+98 = 3105.
      for (int i = 0; i < key.Length; i++)
      {
        hash = (hash * 31);
        hash += key[i];
      }
      return hash;
    }

    /// <summary>
    /// Shuts down the client releasing all connections in the pool.
    /// </summary> 
    private void Shutdown()
    {
      var logger = _loggerFactory.CreateLogger<ConnectionManager>();
      logger.LogInformation("Shutting down connection pools.");

      // A pool that fails to shut down is logged, and the remaining pools still shut down.
      foreach (var pool in _connectionPools)
      {
        try
        {
          pool.Shutdown();
        }
        catch (Exception ex)
        {
          logger.LogError("Error during connection pool shutdown: {0}", ex.ToString());
        }
      }

      logger.LogInformation("ConnectionManager shut down.");
    }

    protected virtual void Dispose(bool disposing)
    {
      // Repeat calls do nothing. Once disposed, GetPoolForKey throws ObjectDisposedException.
      if (!_disposedValue)
      {
        if (disposing)
        {
          Shutdown();
          _connectionPools.Clear();
        }

        _disposedValue = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
    }
  }
}
