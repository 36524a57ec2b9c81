/*
 * Holds a status string and a list of cache objects, which starts empty.
 */
using Velletec.MemoryCache.Shared;

namespace Velletec.MemoryCache.Client.TextCommands;

internal class Result
{
    public string Status { get; set; } = string.Empty;

    public List<CacheObject>? Objects { get; set; } = new List<CacheObject>();
}
