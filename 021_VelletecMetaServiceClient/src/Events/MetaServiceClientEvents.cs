namespace Velletec.MetaService.Client.Events
{
    using System;

    /// <summary>
    /// The meta service client events.
    /// </summary>
    public class MetaServiceClientEvents : Events
    {
        /// <inheritdoc cref="IEventsMonitor{T}.OnEvent" />
        public override IDisposable OnEvent(Action<EventContext> listener)
        {
            // One listener is attached to this object and to both groups, and the returned object
            // detaches all of them together; Cache or Reset set to null are skipped.
            return new Disposables(
                base.OnEvent(listener),
                this.Cache?.OnEvent(listener),
                this.Reset?.OnEvent(listener));
        }

        /// <summary>
        /// Gets the cache events.
        /// </summary>
        /// <value>
        /// The cache events. The default is a <see cref="CacheEvents"/> object.
        /// </value>
        public CacheEvents Cache { get; set; } = new CacheEvents();

        /// <summary>
        /// Gets the reset events.
        /// </summary>
        /// <value>
        /// The reset events. The default is a <see cref="ResetEvents"/> object.
        /// </value>
        public ResetEvents Reset { get; set; } = new ResetEvents();
    }
}
