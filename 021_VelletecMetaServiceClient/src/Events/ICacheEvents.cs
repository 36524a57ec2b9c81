using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Events
{
    /// <summary>
    /// Hooks for refilling caches after the reset interval.
    /// </summary>
    internal interface ICacheEvents
    {
        /// <summary>
        /// Called when then cache should be populated with all configuration domains after reset interval
        /// </summary>
        /// <param name="context">EventContext</param>
        /// <returns>Awaitable Task</returns>
        Task PopulateDomainsCacheInTimeAsync(EventContext context);

        /// <summary>
        /// Called when then cache should be populated with configuration items after reset interval
        /// </summary>
        /// <param name="context">EventContext</param>
        /// <returns>Awaitable Task</returns>
        Task PopulateDomainsItemsCacheInTimeAsync(CacheEventContext context);
    }
}
