/*
 * Builds an IVelletecCache instance from a VelletecCacheOptions value.
 */
namespace Velletec.MemoryCache.Client {
    public interface IVelletecCacheFactory {
        IVelletecCache CreateInstance(VelletecCacheOptions velletecCacheOptions);

    }
}
