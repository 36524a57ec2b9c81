namespace Velletec.MetaService.Client.Events
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// The <see cref="EventContext"/> to events related to cache operations.
    /// </summary>
    public class CacheEventContext : DomainEventContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CacheEventContext"/> class.
        /// </summary>
        /// <param name="domainIds">The domain IDs.</param>
        /// <param name="rootKey">The root key.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="message">The event message.</param>
        /// <param name="exception">[Optional] An occurred exception. The default is <c>null</c>.</param>
        public CacheEventContext(
            IEnumerable<string> domainIds,
            string rootKey,
            CultureInfo culture,
            string message,
            Exception exception = null)
            : this(domainIds, rootKey, culture, message, null, exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CacheEventContext"/> class.
        /// </summary>
        /// <param name="domainIds">The domain IDs.</param>
        /// <param name="rootKey">The root key.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="message">The event message.</param>
        /// <param name="duration">[Optional] The event duration or <c>null</c> if unknown.</param>
        /// <param name="exception">[Optional] An occurred exception. The default is <c>null</c>.</param>
        public CacheEventContext(
            IEnumerable<string> domainIds,
            string rootKey,
            CultureInfo culture,
            string message,
            TimeSpan? duration,
            Exception exception = null)
            : base(domainIds, message, duration, exception)
        {
            // A null root key becomes empty so listeners and messages never see null; culture is
            // kept as given and may be null.
            this.RootKey = rootKey ?? string.Empty;
            this.Culture = culture;
        }

        /// <summary>
        /// Gets the root key.
        /// </summary>
        /// <value>
        /// The root key.
        /// </value>
        public string RootKey { get; }

        /// <summary>
        /// Gets the culture.
        /// </summary>
        /// <value>
        /// The culture.
        /// </value>
        public CultureInfo Culture { get; }
    }
}
