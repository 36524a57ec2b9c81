namespace Velletec.MetaService.Client.Events
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The <see cref="EventContext"/> to events related to domain operations.
    /// </summary>
    public class DomainEventContext : EventContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DomainEventContext"/> class.
        /// </summary>
        /// <param name="domainIds">The domain IDs.</param>
        /// <param name="message">The event message.</param>
        /// <param name="exception">[Optional] An occurred exception. The default is <c>null</c>.</param>
        public DomainEventContext(
            IEnumerable<string> domainIds,
            string message,
            Exception exception = null)
            : this(domainIds, message, null, exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainEventContext"/> class.
        /// </summary>
        /// <param name="domainIds">The domain IDs.</param>
        /// <param name="message">The event message.</param>
        /// <param name="duration">[Optional] The event duration or <c>null</c> if unknown.</param>
        /// <param name="exception">[Optional] An occurred exception. The default is <c>null</c>.</param>
        public DomainEventContext(
            IEnumerable<string> domainIds,
            string message,
            TimeSpan? duration,
            Exception exception = null)
            : base(message, duration, exception)
        {
            // The IDs are copied into a list at construction, so later changes to the source
            // sequence do not affect the context; null gives an empty list.
            this.DomainIds = (domainIds ?? Enumerable.Empty<string>()).ToList();
        }

        /// <summary>
        /// Gets the domain IDs.
        /// </summary>
        /// <value>
        /// The domain IDs.
        /// </value>
        public IReadOnlyList<string> DomainIds { get; }
    }
}
