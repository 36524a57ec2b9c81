/*
 * Wraps another configuration manager so that its cached state is reset on a timer by a background
 * loop, which starts on the first data-access call. The loop first works out an interval: the
 * constructor value if given, else the "Common.Cache.ReaderRefreshPeriodInMin" setting read
 * through domain "*", else a 30-minute default. After that, each time the wait ends it calls
 * base.Reset and raises an event. An explicit Reset of everything, or of a domain for which
 * IsSystemDomainId is true, sets a flag and releases a semaphore so the loop re-reads the interval
 * instead of resetting. Dispose cancels the loop and waits for it before freeing the token source
 * and semaphore.
 */
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Events;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client
{
    internal class TimerResettableConfigurationManager : ConfigurationManagerDecorator
    {
        /// <summary>
        /// Used when the interval cannot be read, and as the lower bound for a configured interval.
        /// </summary>
        private static readonly TimeSpan DefaultResetInterval = TimeSpan.FromMinutes(30D);

        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly IResetEvents _events;
        private readonly TimeSpan? _resetInterval;
        private readonly object _sync;
        /// <summary>
        /// Starts at zero, so a wait on it ends only through a Release from RefreshResetInterval, a
        /// timeout or cancellation.
        /// </summary>
        private readonly SemaphoreSlim _wakeUpResetTaskSignals;

        private bool _disposed;
        /// <summary>
        /// Volatile because it is set by Reset callers on any thread and read by the loop.
        /// </summary>
        private volatile bool _refreshResetInterval;
        private Task _resetTask;

        public TimerResettableConfigurationManager(IConfigurationManager manager, IResetEvents events, TimeSpan? resetInterval = null)
            : base(manager)
        {
            _events = events ?? throw new ArgumentNullException(nameof(events));
            _resetInterval = resetInterval;
            _cancellationTokenSource = new CancellationTokenSource();
            _sync = new object();
            _wakeUpResetTaskSignals = new SemaphoreSlim(0);
        }

        /// <summary>
        /// Passes false so the finalizer does not touch the managed token source, task or
        /// semaphore.
        /// </summary>
        ~TimerResettableConfigurationManager()
        {
            Dispose(false);
        }

        public override Task<IConfigurationDomain> GetDomainAsync(string domainId)
        {
            // Every public data-access method starts the loop before delegating; once the loop
            // exists, this returns at once.
            Initialize();
            return base.GetDomainAsync(domainId);
        }

        public override Task<IConfigurationReader> GetReaderAsync(string domainId, bool systemFallback, CultureInfo culture = null)
        {
            Initialize();
            return base.GetReaderAsync(domainId, systemFallback, culture);
        }

        public override Task<IUserConfiguration> GetUserConfigurationAsync(string domainId, string userId, string context = null)
        {
            Initialize();
            return base.GetUserConfigurationAsync(domainId, userId, context);
        }

        public override Task<IConfigurationWriter> GetWriterAsync(string domainId)
        {
            Initialize();
            return base.GetWriterAsync(domainId);
        }

        public override Task<System.Collections.Generic.IEnumerable<IConfigurationDomain>> ListDomainsAsync()
        {
            Initialize();
            return base.ListDomainsAsync();
        }

        public override Task<(bool, IConfigurationDomain)> TryGetDomainAsync(string domainId)
        {
            Initialize();
            return base.TryGetDomainAsync(domainId);
        }

        public override void Reset()
        {
            base.Reset();
            // Wakes the loop so the next wait uses a freshly read interval rather than the
            // remainder of the old one.
            RefreshResetInterval();
        }

        public override void Reset(string domainId)
        {
            base.Reset(domainId);

            if (domainId.IsSystemDomainId())
            {
                RefreshResetInterval();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _cancellationTokenSource.Cancel();

                try
                {
                    // Cancellation ends the loop with an exception, which Wait rethrows, so the
                    // exception is swallowed here.
                    _resetTask?.Wait();
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    _cancellationTokenSource.Dispose();
                }

                _wakeUpResetTaskSignals.Dispose();
            }

            _disposed = true;

            base.Dispose(disposing);
        }

        protected override void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        private async Task<TimeSpan> GetConfigurationResetIntervalAsync()
        {
            var reader = await base.GetReaderAsync("*", false, null).ConfigureAwait(false);
            var interval = await reader.GetIntAsync("Common.Cache.ReaderRefreshPeriodInMin").ConfigureAwait(false);

            // Examples: a setting of -5 gives TimeSpan.MaxValue, which the loop turns into an
            // endless wait. A setting of 10 is raised to 30 minutes, and 45 stays 45 minutes.
            if (interval < 0)
            {
                return TimeSpan.MaxValue;
            }

            if (interval <= DefaultResetInterval.TotalMinutes)
            {
                return DefaultResetInterval;
            }

            return TimeSpan.FromMinutes(interval);
        }

        private async Task<TimeSpan> GetResetIntervalSafeAsync()
        {
            // An explicit interval wins and is not floored; zero or a negative value later means
            // waiting only for signals.
            if (_resetInterval.HasValue)
            {
                return _resetInterval.Value;
            }

            try
            {
                return await GetConfigurationResetIntervalAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // The failure is reported, and the default is used rather than stopping the loop.
                await _events.FailedToUseConfigurationResetIntervalAsync(e).ConfigureAwait(false);
                return DefaultResetInterval;
            }
        }

        private void Initialize()
        {
            // Double-checked locking, so only one loop is ever started even when the first calls
            // race.
            if (_resetTask is not null)
            {
                return;
            }

            lock (_sync)
            {
                if (_resetTask is not null)
                {
                    return;
                }

                // Unwrap makes _resetTask track the whole async loop, not just its first
                // synchronous part, so Dispose can wait on it.
                _resetTask = Task.Factory.StartNew(ResetAsync, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).Unwrap();
            }
        }

        private void RefreshResetInterval()
        {
            ThrowIfDisposed();

            _refreshResetInterval = true;
            _wakeUpResetTaskSignals.Release();
        }

        private async Task ResetAsync()
        {
            var cancellationToken = _cancellationTokenSource.Token;
            TimeSpan? resetInterval = null;

            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // On the first pass and after a refresh request, this only loads the interval,
                    // so the first timed reset comes one interval after start-up.
                    if (!resetInterval.HasValue || _refreshResetInterval)
                    {
                        resetInterval = await GetResetIntervalSafeAsync().ConfigureAwait(false);
                        _refreshResetInterval = false;
                    }
                    else
                    {
                        base.Reset();
                        await _events.TimerResetConfigurationManagerAsync().ConfigureAwait(false);
                    }
                }
                catch
                {
                    // ignored
                }

                // Covers an exception thrown before the first interval was assigned.
                var time = resetInterval ?? DefaultResetInterval;

                // A non-positive interval, or one above int.MaxValue milliseconds (including
                // TimeSpan.MaxValue), cannot be passed as a timeout, so the loop waits until it is
                // signalled or cancelled.
                if (time <= TimeSpan.Zero || time.TotalMilliseconds > int.MaxValue)
                {
                    time = Timeout.InfiniteTimeSpan;
                }
                else
                {
                    // Adds up to plus or minus 10 percent: 30 minutes becomes a random time
                    // between 27 and 33 minutes.
                    var deviation = (new Random().NextDouble() * 2 - 1) * (time.TotalMinutes / 10); // 10% deviation
                    time = time.Add(TimeSpan.FromMinutes(deviation));
                }

                // Throws OperationCanceledException on cancellation; that exception is outside the
                // try, so it ends the loop.
                await _wakeUpResetTaskSignals.WaitAsync(time, cancellationToken).ConfigureAwait(false);

                // Drains releases that piled up, so several Reset calls in a row lead to a single
                // interval refresh.
                while (_wakeUpResetTaskSignals.CurrentCount > 0)
                {
                    await _wakeUpResetTaskSignals.WaitAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
