using System;

namespace Velletec.MetaService.Client.Events
{
    /// <summary>
    /// Lets callers listen for events of one context type.
    /// </summary>
    public interface IEventsMonitor<out TContext>
        where TContext : EventContext
    {
        /// <summary>
        /// Register an <see cref="Action{TContext}"/> to be invoked when an event happen
        /// </summary>
        /// <param name="listener">Event listener</param>
        /// <returns><see cref="IDisposable"/> object to un-register the event listener.</returns>
        IDisposable OnEvent(Action<TContext> listener);
    }
}
