namespace Velletec.MetaService.Client.Events
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;

    /// <summary>
    /// The disposable meant for duration measurement purpose.
    /// Its <see cref="DisposeAsync"/> method is called to invoke the specified event function with the evaluated duration.
    /// After the <see cref="DisposeAsync"/> is called, the <see cref="DisposeAsync"/> will do nothing.
    /// </summary>
    internal class DurationEvent : IAsyncDisposable
    {
        private readonly Func<TimeSpan, Task> _eventFunc;
        private readonly Stopwatch _stopwatch;
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="DurationEvent"/> class.
        /// </summary>
        /// <param name="eventFunc">The event function to be invoked with the measured duration.</param>
        public DurationEvent(Func<TimeSpan, Task> eventFunc)
        {
            // A null callback is replaced by a no-op so disposal never throws from a null
            // delegate.
            this._eventFunc = eventFunc ?? EmptyEventFunc;
            // Timing starts at construction, which is why callers are told to create it as the
            // first statement.
            this._stopwatch = Stopwatch.StartNew();
        }

        /// <inheritdoc cref="IAsyncDisposable.DisposeAsync" />
        public ValueTask DisposeAsync()
        {
            // Repeat disposals do nothing, so the event fires at most once with the first measured
            // time.
            if (this._disposed)
            {
                return new ValueTask();
            }

            this._stopwatch.Stop();
            // The flag is set before the callback runs, so a callback that throws still leaves the
            // object disposed.
            this._disposed = true;

            return new ValueTask(this._eventFunc(this._stopwatch.Elapsed));
        }

        private static Task EmptyEventFunc(TimeSpan duration) => Task.CompletedTask;
    }
}
