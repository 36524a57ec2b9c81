/*
 * Holds one cached value's bytes, flags and cas number in readonly fields set by the constructor,
 * on top of the LRU bookkeeping inherited from LruCacheObject.
 */
namespace Velletec.MemoryCache.Shared;

public class CacheObject : LruCacheObject
{
    public readonly long cas;
    public readonly byte[] data;
    public readonly uint flags;

    public CacheObject(byte[] data, uint flags, long cas)
    {
        this.data = data;
        this.flags = flags;
        this.cas = cas;
    }
}
