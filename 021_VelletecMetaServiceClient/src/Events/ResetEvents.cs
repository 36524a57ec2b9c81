namespace Velletec.MetaService.Client.Events
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// The class for events related to reset operations.
    /// </summary>
    public class ResetEvents : Events, IResetEvents
    {
        /// <inheritdoc cref="IResetEvents.FailedToUseConfigurationResetIntervalAsync" />
        Task IResetEvents.FailedToUseConfigurationResetIntervalAsync(EventContext context)
        {
            // Every reset event tells generic listeners first, then calls the overridable handler,
            // which may return null.
            this.OnEvent(context);
            return this.FailedToUseConfigurationResetIntervalAsync(context) ?? Task.CompletedTask;
        }

        /// <inheritdoc cref="IResetEvents.ResetConfigurationManagerAsync" />
        Task IResetEvents.ResetConfigurationManagerAsync(EventContext context)
        {
            // The same pattern holds for the general reset; the null task falls back to a
            // completed one.
            this.OnEvent(context);
            return this.ResetConfigurationManagerAsync(context) ?? Task.CompletedTask;
        }

        /// <inheritdoc cref="IResetEvents.ResetConfigurationManagerForDomainAsync" />
        Task IResetEvents.ResetConfigurationManagerForDomainAsync(DomainEventContext context)
        {
            // The domain context reaches generic listeners as a plain EventContext, so they must
            // cast to see DomainIds.
            this.OnEvent(context);
            return this.ResetConfigurationManagerForDomainAsync(context) ?? Task.CompletedTask;
        }

        /// <inheritdoc cref="IResetEvents.TimerResetConfigurationManagerAsync" />
        Task IResetEvents.TimerResetConfigurationManagerAsync(EventContext context)
        {
            // Timer resets use the same order: listeners first, then the handler, never a null
            // task.
            this.OnEvent(context);
            return this.TimerResetConfigurationManagerAsync(context) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Gets or sets the handler that is called when failed to use configuration reset interval event occurs.
        /// The default behavior is to return a completed <see cref="Task"/>.
        /// </summary>
        public Func<EventContext, Task> OnFailedToUseConfigurationResetInterval { get; set; } = (context) => Task.CompletedTask;

        /// <summary>
        /// Gets or sets the handler that is called when reset configuration manager event occurs.
        /// The default behavior is to return a completed <see cref="Task"/>.
        /// </summary>
        public Func<EventContext, Task> OnResetConfigurationManager { get; set; } = (context) => Task.CompletedTask;

        /// <summary>
        /// Gets or sets the handler that is called when reset configuration manager for domain event occurs.
        /// The default behavior is to return a completed <see cref="Task"/>.
        /// </summary>
        public Func<DomainEventContext, Task> OnResetConfigurationManagerForDomain { get; set; } = (context) => Task.CompletedTask;

        /// <summary>
        /// Gets or sets the handler that is called when timer reset configuration manger event occurs.
        /// The default behavior is to return a completed <see cref="Task"/>.
        /// </summary>
        public Func<EventContext, Task> OnTimerResetConfigurationManager { get; set; } = (context) => Task.CompletedTask;

        /// <summary>
        /// The message that is called when failed to use configuration reset interval event occurs.
        /// The default behavior is to call the <see cref="OnFailedToUseConfigurationResetInterval"/>.
        /// </summary>
        /// <param name="context">The event context.</param>
        /// <returns>A completed <see cref="Task"/>.</returns>
        protected virtual Task FailedToUseConfigurationResetIntervalAsync(EventContext context)
            => this.OnFailedToUseConfigurationResetInterval?.Invoke(context) ?? Task.CompletedTask;

        /// <summary>
        /// The message that is called when reset configuration manager event occurs.
        /// The default behavior is to call the <see cref="OnResetConfigurationManager"/>.
        /// </summary>
        /// <param name="context">The event context.</param>
        /// <returns>A completed <see cref="Task"/>.</returns>
        protected virtual Task ResetConfigurationManagerAsync(EventContext context)
            => this.OnResetConfigurationManager?.Invoke(context) ?? Task.CompletedTask;

        /// <summary>
        /// The message that is called when reset configuration manager for domain event occurs.
        /// The default behavior is to call the <see cref="OnResetConfigurationManagerForDomain"/>.
        /// </summary>
        /// <param name="context">The event context.</param>
        /// <returns>A completed <see cref="Task"/>.</returns>
        protected virtual Task ResetConfigurationManagerForDomainAsync(DomainEventContext context)
            => this.OnResetConfigurationManagerForDomain?.Invoke(context) ?? Task.CompletedTask;

        /// <summary>
        /// The message that is called when timer reset configuration manager event occurs.
        /// The default behavior is to call the <see cref="OnTimerResetConfigurationManager"/>.
        /// </summary>
        /// <param name="context">The event context.</param>
        /// <returns>A completed <see cref="Task"/>.</returns>
        protected virtual Task TimerResetConfigurationManagerAsync(EventContext context)
            => this.OnTimerResetConfigurationManager?.Invoke(context) ?? Task.CompletedTask;
    }
}
