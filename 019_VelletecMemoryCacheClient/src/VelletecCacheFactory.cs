/*
 * Builds a separate IVelletecCache for each options object; the only things shared are the
 * environment info and logger factory given at construction.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Velletec.MemoryCache.Client;

internal class VelletecCacheFactory : IVelletecCacheFactory
{
    private readonly IEnvironmentInfo _environmentInfo;
    private readonly ILoggerFactory? _loggerFactory;

    public VelletecCacheFactory(IEnvironmentInfo environmentInfo, ILoggerFactory? loggerFactory = null)
    {
        _environmentInfo = environmentInfo;
        _loggerFactory = loggerFactory;
    }
    public IVelletecCache CreateInstance(VelletecCacheOptions velletecCacheOptions)
    {
        // Each call builds a new VelletecCacheClient and so a new ConnectionManager, and disposing
        // that client releases the manager.
        return new VelletecCacheClient(Options.Create(velletecCacheOptions), _environmentInfo, _loggerFactory);
    }
}
