namespace Velletec.MetaService.Client.Events
{
    using System;

    /// <summary>
    /// The event context.
    /// </summary>
    public class EventContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventContext"/> class.
        /// </summary>
        /// <param name="message">The event message.</param>
        /// <param name="exception">[Optional] An occurred exception. The default is <c>null</c>.</param>
        public EventContext(string message, Exception exception = null)
            : this(message, null, exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventContext"/> class.
        /// </summary>
        /// <param name="message">The event message.</param>
        /// <param name="duration">[Optional] The event duration or <c>null</c> if unknown.</param>
        /// <param name="exception">[Optional] An occurred exception. The default is <c>null</c>.</param>
        public EventContext(string message, TimeSpan? duration, Exception exception = null)
        {
            // A null message is stored as empty so consumers can format it without null checks;
            // duration and exception may stay null.
            this.Message = message ?? string.Empty;
            this.Duration = duration;
            this.Exception = exception;
        }

        /// <summary>
        /// Gets the event message.
        /// </summary>
        /// <value>
        /// The event message.
        /// </value>
        public string Message { get; }

        /// <summary>
        /// Gets the duration.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        public TimeSpan? Duration { get; }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        /// <value>
        /// The occurred exception or <c>null</c>.
        /// </value>
        public Exception Exception { get; }
    }
}
