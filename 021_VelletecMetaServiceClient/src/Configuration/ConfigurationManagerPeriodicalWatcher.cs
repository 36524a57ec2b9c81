namespace Velletec.MetaService.Client.Configuration
{
    using System;
    using System.Threading;
    using Microsoft.Extensions.Primitives;

    /// <summary>
    /// Returns a new <see cref="CancellationChangeToken"/> every interval which causes
    /// <see cref="Microsoft.Extensions.Configuration.ConfigurationReloadToken"/> to cancel and 
    /// re-read/reload all configuration providers by calling the 
    /// <see cref="Microsoft.Extensions.Configuration.IConfigurationRoot.Reload()"/> method.
    /// </summary>
    public class ConfigurationManagerPeriodicalWatcher : IConfigurationManagerWatcher, IDisposable
    {
        private readonly Timer _timer;
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationManagerPeriodicalWatcher"/> class.
        /// </summary>
        /// <param name="refreshInterval">The refresh interval.</param>
        public ConfigurationManagerPeriodicalWatcher(TimeSpan refreshInterval)
        {
            // The timer fires first after one interval and then at every interval; a zero interval
            // fires at once, and an infinite interval never fires.
            this._timer = new Timer(this.Change, null, refreshInterval, refreshInterval);
        }
        
        /// <summary>
        /// <para>Called when a configuration that uses watcher is got disposed.</para>
        /// <para>Releases a timer and cancellation token source used by the watcher.</para>
        /// </summary>
        public void Dispose()
        {
            // Disposing the timer stops further cancellations before the current token source is
            // released.
            this._timer?.Dispose();
            this._cancellationTokenSource?.Dispose();
        }

        /// <inheritdoc cref="IConfigurationManagerWatcher.Watch" />
        public IChangeToken Watch()
        {
            // The previous source is disposed before being replaced, so only the newest token
            // stays live.
            this._cancellationTokenSource?.Dispose();
            this._cancellationTokenSource = new CancellationTokenSource();
            // Tokens handed out before now belong to disposed sources and are never cancelled.
            return new CancellationChangeToken(this._cancellationTokenSource.Token);
        }

        /// <summary>
        /// Called every predefined refresh interval to cancel the old <see cref="IChangeToken"/>
        /// and create the new one.
        /// </summary>
        /// <param name="state">Always <c>null</c>.</param>
        private void Change(object state)
        {
            // If Watch was never called there is no source, and the tick does nothing.
            var source = this._cancellationTokenSource;
            try
            {
                source?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The source was replaced and released by Watch; its tokens are never cancelled.
            }
        }
    }
}
