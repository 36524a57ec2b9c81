/*
 * Base for cache entries, holding the key, size, last-touch time and an optional lifetime, and
 * deciding from these whether an entry has expired.
 */
namespace Velletec.MemoryCache.Shared;

public abstract class LruCacheObject
{
    protected LruCacheObject()
    {
        // TimeSpan.MinValue means "no expiry"; IsExpired treats it as never expired.
        ExpiresAfter = TimeSpan.MinValue;
    }

    public TimeSpan ExpiresAfter { get; set; }
    public string Key { get; set; }
    public int Size { get; set; }
    public DateTime Touched { get; set; }

    public bool IsExpired
    {
        get
        {
            if (ExpiresAfter != TimeSpan.MinValue)
            {
                // Touched is compared against UtcNow, so it must hold a UTC time. For example,
                // Touched at 10:00 with a 5-minute lifetime is expired from just after 10:05.
                return Touched.Add(ExpiresAfter) < DateTime.UtcNow;
            }
            return false;
        }
    }
}
