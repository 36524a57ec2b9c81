namespace Velletec.MetaService.Client.Events
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// The class for events related to cache operations.
    /// </summary>
    public class CacheEvents : Events, ICacheEvents
    {
        /// <inheritdoc cref="ICacheEvents.PopulateDomainsCacheInTimeAsync" />
        Task ICacheEvents.PopulateDomainsCacheInTimeAsync(EventContext context)
        {
            // Plain listeners registered through OnEvent are notified before the typed handler,
            // and they run even if the handler later throws.
            this.OnEvent(context);
            // An override may return null; the fallback keeps callers from awaiting a null task.
            return this.PopulateDomainsCacheInTimeAsync(context) ?? Task.CompletedTask;
        }

        /// <inheritdoc cref="ICacheEvents.PopulateDomainsItemsCacheInTimeAsync" />
        Task ICacheEvents.PopulateDomainsItemsCacheInTimeAsync(CacheEventContext context)
        {
            // Same order as above: generic listeners first, then the overridable handler for the
            // item cache event.
            this.OnEvent(context);
            return this.PopulateDomainsItemsCacheInTimeAsync(context) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Gets or sets the handler that is called when populate domains cache event occurs.
        /// The default behavior is to return a completed <see cref="Task"/>.
        /// </summary>
        public Func<EventContext, Task> OnPopulateDomainsCacheInTime { get; set; } = (context) => Task.CompletedTask;

        /// <summary>
        /// Gets or sets the handler that is called when populate domains items cache event occurs.
        /// The default behavior is to return a completed <see cref="Task"/>.
        /// </summary>
        public Func<CacheEventContext, Task> OnPopulateDomainsItemsCacheInTime { get; set; } = (context) => Task.CompletedTask;

        /// <summary>
        /// The message that is called when populate domains cache event occurs.
        /// The default behavior is to call the <see cref="OnPopulateDomainsCacheInTime"/>.
        /// </summary>
        /// <param name="context">The event context.</param>
        /// <returns>A completed <see cref="Task"/>.</returns>
        protected virtual Task PopulateDomainsCacheInTimeAsync(EventContext context)
            => this.OnPopulateDomainsCacheInTime?.Invoke(context) ?? Task.CompletedTask;

        /// <summary>
        /// The message that is called when populate domains items cache event occurs.
        /// The default behavior is to call the <see cref="OnPopulateDomainsItemsCacheInTime"/>.
        /// </summary>
        /// <param name="context">The event context.</param>
        /// <returns>A completed <see cref="Task"/>.</returns>
        protected virtual Task PopulateDomainsItemsCacheInTimeAsync(CacheEventContext context)
            => this.OnPopulateDomainsItemsCacheInTime?.Invoke(context) ?? Task.CompletedTask;
    }
}
