namespace Velletec.MetaService.Client.Events
{
    using System;
    using System.Globalization;

    /// <summary>
    /// The <see cref="ICacheEvents"/> extensions.
    /// </summary>
    internal static class CacheEventsExtensions
    {
        /// <summary>
        /// Should be called when populate domains cache took place and should 
        /// be invoked as early as possible in the first statement of the calling method.
        /// </summary>
        /// <param name="events">The events object.</param>
        /// <returns>The disposable for measurements.</returns>
        public static IAsyncDisposable PopulateDomainsCacheInTimeAsync(this ICacheEvents events)
            => new DurationEvent(duration => events.PopulateDomainsCacheInTimeAsync(new EventContext($"Populate domains cache in {duration}.", duration)));

        /// <summary>
        /// Should be called when populate domains items cache took place and should 
        /// be invoked as early as possible in the first statement of the calling method.
        /// </summary>
        /// <param name="events">The events object.</param>
        /// <param name="domains">The domains.</param>
        /// <param name="rootKey">The root key.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The disposable for measurements.</returns>
        public static IAsyncDisposable PopulateDomainsItemsCacheInTimeAsync(this ICacheEvents events,
            IConfigurationDomains domains,
            string rootKey,
            CultureInfo culture)
            => new DurationEvent(duration =>
            {
                // Null domains are replaced before use, so the message and DomainIds show an empty
                // list rather than failing.
                domains ??= ConfigurationDomains.Empty;
                // The message lists domain keys joined by commas, for example "a,b" for two
                // domains.
                var joinedDomainIds = string.Join(",", domains.Keys);
                // The callback runs only when the DurationEvent is disposed, so duration covers
                // the time from creation to disposal.
                var context = new CacheEventContext(domains.Keys, rootKey, culture, $"Populate domain's items cache for domains '{joinedDomainIds}' and root key '{rootKey}' and culture '{culture}' in {duration}.", duration);
                return events.PopulateDomainsItemsCacheInTimeAsync(context);
            });
    }
}
