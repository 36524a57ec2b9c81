/*
 * Carries the memory cache settings read from system configuration, including the network segments
 * whose hosts become cache endpoints on Port. The kilobyte properties read and write the byte
 * values.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MemoryCache.Client
{
  internal class CacheMetaConfiguration
  {
    // Individual item size
    [ConfigurationIgnore]
    public int ItemMaxSizeBytes { get; set; }
    public int ItemMaxSizeKb
    {
      // Integer division rounds down and the result is never below 1, so 500 bytes reads as 1 and
      // 2560 bytes reads as 2.
      get => Math.Max(1, ItemMaxSizeBytes / 1024);
      set => ItemMaxSizeBytes = value * 1024;
    }

    // Total cache size
    [ConfigurationIgnore]
    public int MaxSizeBytes { get; set; }
    public int MaxSizeKb
    {
      get => Math.Max(1, MaxSizeBytes / 1024);
      set => MaxSizeBytes = value * 1024;
    }
    public int MaxLineLength { get; set; }
    public int ExpireIntervalS { get; set; }
    public int ClientRetryIntervalS { get; set; }

    public int Port { get; set; } = 11211;

    private TimeSpan _clientRetryInterval = TimeSpan.MinValue;
    public TimeSpan ClientRetryInterval
    {
      get
      {
        // MinValue means not yet computed. After the first read the value stays cached, so later
        // changes to ClientRetryIntervalS are not picked up.
        if (_clientRetryInterval == TimeSpan.MinValue)
        {
          _clientRetryInterval = new TimeSpan(0, 0, ClientRetryIntervalS);
        }
        return _clientRetryInterval;
      }
    }

    public List<NetworkSegment>? Networks { get; set; }
  }
}
