/*
 * Holds cache settings: caching starts enabled, with no reset interval and a
 * CacheMissThrottleDelay of five seconds.
 */
using System;

namespace Velletec.MetaService.Client.Options;

public class CacheOptions : ICacheOptions
{
    public bool Enabled { get; set; } = true;

    public TimeSpan? ResetInterval { get; set; }

    public TimeSpan CacheMissThrottleDelay { get; set; } = TimeSpan.FromSeconds(5.0d);
}
