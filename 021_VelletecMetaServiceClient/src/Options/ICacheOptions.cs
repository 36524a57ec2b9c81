/*
 * Cache settings: an on/off flag, an optional reset interval and a cache-miss throttle delay.
 */
using System;

namespace Velletec.MetaService.Client.Options
{
    internal interface ICacheOptions
    {
        bool Enabled { get; }

        TimeSpan? ResetInterval { get; }

        TimeSpan CacheMissThrottleDelay { get; }
    }
}
