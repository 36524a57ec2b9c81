using System.Collections.ObjectModel;

namespace Velletec.MemoryCache.Client;

/// <summary>
/// A server address with optional per-endpoint pool and timeout settings.
/// </summary>
public class CacheEndPoint
{
    public CacheEndPoint(string host, int port)
    {
        Host = host;
        Port = port;
    }
    /// <summary>
    /// Hostname or IP Address of the server
    /// </summary>
    public string Host { get; set; }

    /// <summary>
    /// Port number the server is listening on.
    /// </summary>
    public int Port { get; set; }

    /// <summary>
    /// Minimum size of client pool. if not set use <see cref="VelletecCacheOptions.DefaultMinPoolSize"/>
    /// </summary>
    public int MinPoolSize { get; set; }

    /// <summary>
    /// Maximum size of client pool. if not set use <see cref="VelletecCacheOptions.DefaultMaxPoolSize"/>
    /// </summary>
    public int MaxPoolSize { get; set; }

    /// <summary>
    /// Operation timeout. client will fail when the operation timeouts. if not set use <see cref="VelletecCacheOptions.DefaultTimeoutMs"/>
    /// </summary>
    public int TimeoutMs { get; set; }
}


/// <summary>
/// Allows endpoints to be added as host and port in a collection initializer.
/// </summary>
public class EndPointCollection : Collection<CacheEndPoint>
{
    public void Add(string host, int port)
    {
        Add(new CacheEndPoint(host, port));
    }
}

/// <summary>
/// Kunfiguracje for velletec memory cache
/// </summary>
public class VelletecCacheOptions
{
    public string? Network { get; set; }
    /// <summary>
    /// Settable wrappers keep a default value alongside whatever the caller assigns.
    /// </summary>
    public Settable<string> KeyPrefix { get; set; } = new(string.Empty);
    public Settable<int> DefaultMinPoolSize { get; set; } = new(1);
    /// <summary>
    /// A default maximum of 1 means one connection per endpoint unless it is raised.
    /// </summary>
    public Settable<int> DefaultMaxPoolSize { get; set; } = new(1);
    public Settable<int> DefaultTimeoutMs { get; set; } = new(1000);
    public EndPointCollection EndPoints { get; } = new();
}
