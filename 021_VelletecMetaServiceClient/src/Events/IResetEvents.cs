using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Events
{
    /// <summary>
    /// Hooks raised when the configuration manager or a domain must be rebuilt.
    /// </summary>
    internal interface IResetEvents
    {
        /// <summary>
        /// Called when <see cref="IConfigurationManager"/> should be recreated due to timer triggered reset interval
        /// </summary>
        /// <param name="context">EventContext</param>
        /// <returns>Awaitable Task</returns>
        Task TimerResetConfigurationManagerAsync(EventContext context);
        /// <summary>
        /// Called when <see cref="IConfigurationDomain"/> does not exist in the cache and should be recreated
        /// </summary>
        /// <param name="context">EventContext</param>
        /// <returns>Awaitable Task</returns>
        Task ResetConfigurationManagerForDomainAsync(DomainEventContext context);
        /// <summary>
        /// Called when <see cref="IConfigurationManager"/> does not exist in the cache and should be recreated
        /// </summary>
        /// <param name="context">EventContext</param>
        /// <returns>Awaitable Task</returns>
        Task ResetConfigurationManagerAsync(EventContext context);
        /// <summary>
        /// Called when Service connectivity is broken and attempt is made to use cached configuration with fallback on exception set to False
        /// </summary>
        /// <param name="context">EventContext</param>
        /// <returns>Awaitable Task</returns>
        Task FailedToUseConfigurationResetIntervalAsync(EventContext context);
    }
}
