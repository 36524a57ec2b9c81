namespace Velletec.MetaService.Client.Events
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// The <see cref="IResetEvents"/> extensions.
    /// </summary>
    internal static class ResetEventsExtensions
    {
        /// <summary>
        /// Should be called when failed to use configuration reset interval and should 
        /// be invoked as early as possible in the first statement of the calling method.
        /// </summary>
        /// <param name="events">The events object.</param>
        /// <param name="exception">The exception.</param>
        /// <returns>A completed <see cref="Task"/>.</returns>
        public static Task FailedToUseConfigurationResetIntervalAsync(this IResetEvents events, Exception exception)
            => events.FailedToUseConfigurationResetIntervalAsync(
                context: new EventContext("Failed to use configuration reset interval.", exception));

        /// <summary>
        /// Should be called when reset configuration manager is started and should 
        /// be invoked as early as possible in the first statement of the calling method.
        /// </summary>
        /// <param name="events">The events object.</param>
        /// <returns>A completed <see cref="Task"/>.</returns>
        public static Task ResetConfigurationManagerAsync(this IResetEvents events)
            => events.ResetConfigurationManagerAsync(
                context: new EventContext("Reset configuration manager."));

        /// <summary>
        /// Should be called when reset configuration manager for spceified domain is started and should 
        /// be invoked as early as possible in the first statement of the calling method.
        /// </summary>
        /// <param name="events">The events object.</param>
        /// <param name="domainId">The domain ID.</param>
        /// <returns>A completed <see cref="Task"/>.</returns>
        public static Task ResetConfigurationManagerForDomainAsync(this IResetEvents events, string domainId)
            => events.ResetConfigurationManagerForDomainAsync(
                context: new DomainEventContext(new[] { domainId }, $"Reset configuration manager for domain '{domainId}'."));

        /// <summary>
        /// Should be called when timer reset configuration manager is started and should 
        /// be invoked as early as possible in the first statement of the calling method.
        /// </summary>
        /// <param name="events">The events object.</param>
        /// <returns>A completed <see cref="Task"/>.</returns>
        public static Task TimerResetConfigurationManagerAsync(this IResetEvents events)
            => events.TimerResetConfigurationManagerAsync(
                context: new EventContext("Timer reset configuration manager."));
    }
}
