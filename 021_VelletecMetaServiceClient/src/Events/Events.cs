namespace Velletec.MetaService.Client.Events
{
    using System;

    /// <summary>
    /// The <see cref="IEventsMonitor{T}"/> implementation for receiving events with <see cref="EventContext"/>.
    /// </summary>
    public class Events : EventsBase, IEventsMonitor<EventContext>
    {
        /// <summary>
        /// The listener related to events with a <see cref="EventContext"/>.
        /// </summary>
        private event Action<EventContext> Event;

        /// <inheritdoc cref="IEventsMonitor{T}.OnEvent" />
        public virtual IDisposable OnEvent(Action<EventContext> listener)
        {
            // Null is rejected here, unlike OnEventDisposable, which would accept it as a no-op.
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            // The returned object subscribes at once and removes the listener when disposed.
            return new OnEventDisposable<EventContext>(
                listen => { this.Event += listen; },
                listen => { this.Event -= listen; },
                listener);
        }

        /// <summary>
        /// Should be called whenever an event occurs to invoke the <see cref="Event"/> listeners.
        /// </summary>
        /// <param name="context">The event context.</param>
        protected void OnEvent(EventContext context)
        {
            // Listeners run synchronously in subscription order; an exception from one stops the
            // rest and reaches the caller.
            this.Event?.Invoke(context);
        }
    }
}
