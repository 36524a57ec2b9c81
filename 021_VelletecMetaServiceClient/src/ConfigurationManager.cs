/*
 * Resolves configuration domains from an injected source and hands out readers, writers and
 * per-user configuration bound to a resolved domain. Lookups go through TryGetDomainAsync, which
 * maps the system domain ID to a built-in domain, asks the source for any other ID, and wraps each
 * found domain with a reader that falls back to system values. GetDomainAsync turns a miss into an
 * exception, and the reader, writer and user-configuration getters build on it. Every public
 * member other than Dispose checks the disposed flag first, and the Reset overloads reset a
 * resettable source before raising reset events.
 */
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Events;
using Velletec.MetaService.Client.Extensions;
using Velletec.MetaService.Client.Providers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client
{
    /// <summary>
    /// Configuration manager to use with IoC principle.
    /// </summary>
    /// <seealso cref="IConfigurationManager"/>
    internal class ConfigurationManager : IConfigurationManager
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="ConfigurationManager"/> class.
        /// </summary>
        /// <param name="applicationKeyProvider">The application key provider.</param>
        /// <param name="readerFactory">The configuration reader factory.</param>
        /// <param name="writerFactory">The configuration writer factory.</param>
        /// <param name="configurationSource">The configuration source.</param>
        /// <param name="userConfigurationSource">The user configuration source.</param>
        /// <param name="cultureProvider">The culture info provider.</param>
        /// <param name="events">The center of event management.</param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="applicationKeyProvider"/> cannot be <see langword="null"/> or
        ///     <paramref name="readerFactory"/> cannot be <see langword="null"/> or
        ///     <paramref name="writerFactory"/> cannot be <see langword="null"/> or
        ///     <paramref name="configurationSource"/> cannot be <see langword="null"/> or
        ///     <paramref name="userConfigurationSource"/> cannot be <see langword="null"/> or
        ///     <paramref name="cultureProvider"/> cannot be <see langword="null"/> or
        ///     <paramref name="events"/> cannot be <see langword="null"/>.
        /// </exception>
        public ConfigurationManager(IApplicationKeyProvider applicationKeyProvider,
                                    IConfigurationReaderFactory readerFactory,
                                    IConfigurationWriterFactory writerFactory,
                                    IConfigurationSource configurationSource,
                                    IUserConfigurationSource userConfigurationSource,
                                    ICultureProvider cultureProvider,
                                    IResetEvents events)
        {
            // Each dependency is checked here so later members can use the fields without null
            // checks; the first null argument in parameter order is the one reported.
            _applicationKeyProvider = applicationKeyProvider ?? throw new ArgumentNullException(nameof(applicationKeyProvider));
            _readerFactory = readerFactory ?? throw new ArgumentNullException(nameof(readerFactory));
            _writerFactory = writerFactory ?? throw new ArgumentNullException(nameof(writerFactory));
            _configurationSource = configurationSource ?? throw new ArgumentNullException(nameof(configurationSource));
            _userConfigurationSource = userConfigurationSource ?? throw new ArgumentNullException(nameof(userConfigurationSource));
            _cultureProvider = cultureProvider ?? throw new ArgumentNullException(nameof(cultureProvider));
            _events = events ?? throw new ArgumentNullException(nameof(events));
        }

        /// <summary>
        /// Finalizes an instance of <see cref="ConfigurationManager"/> class.
        /// </summary>
        ~ConfigurationManager()
        {
            // Passing false takes the finalizer path, but Dispose(bool) does the same work either
            // way since it only sets the flag.
            Dispose(disposing: false);
        }

        #endregion Constructors

        #region Public properties

        /// <inheritdoc/>
        public string ApplicationKey
        {
            get
            {
                ThrowIfDisposed();
                return _applicationKeyProvider.Get();
            }
        }

        /// <inheritdoc/>
        public string SystemDomainId
        {
            get
            {
                ThrowIfDisposed();
                // A fixed wildcard ID; ListDomainsAsync removes this key from the listed domains,
                // so the system domain is reached only by ID lookup.
                return "*";
            }
        }

        #endregion Public properties

        #region Public methods

        /// <inheritdoc/>
        public async Task<IConfigurationDomain> GetDomainAsync(string domainId)
        {
            ThrowIfDisposed();
            // Checked here as well as in TryGetDomainAsync so an empty ID gives a
            // ConfigurationDomainException naming the argument instead of the generic not-found
            // exception.
            if (string.IsNullOrEmpty(domainId))
            {
                throw new ConfigurationDomainException("The domain ID cannot be null or empty.", nameof(domainId));
            }
            var res = await TryGetDomainAsync(domainId).ConfigureAwait(false);
            // A miss from the source becomes InvalidConfigurationDomainException carrying the
            // requested ID, so callers never receive a null domain from this method.
            if (!res.found)
            {
                throw new InvalidConfigurationDomainException(domainId);
            }
            return res.domain;
        }

        /// <inheritdoc/>
        public async Task<IConfigurationReader> GetReaderAsync(string domainId, bool systemFallback, CultureInfo culture = null)
        {
            ThrowIfDisposed();
            // Resolving first means an unknown or empty ID throws before any reader is built; the
            // domain passed on is already decorated.
            var domain = await GetDomainAsync(domainId).ConfigureAwait(false);
            return GetReader(domain, systemFallback, culture);
        }

        /// <inheritdoc/>
        public async Task<IUserConfiguration> GetUserConfigurationAsync(string domainId, string userId, string context = null)
        {
            ThrowIfDisposed();
            var domain = await GetDomainAsync(domainId).ConfigureAwait(false);
            if (string.IsNullOrEmpty(context))
            {
                // A null or empty context falls back to the application key, which is then used as
                // the context value for the user configuration.
                context = ApplicationKey;
            }
            return new UserConfiguration(_userConfigurationSource, domain, userId, context);
        }

        /// <inheritdoc/>
        public async Task<IConfigurationWriter> GetWriterAsync(string domainId)
        {
            ThrowIfDisposed();
            var domain = await GetDomainAsync(domainId).ConfigureAwait(false);
            return GetWriter(domain);
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<IConfigurationDomain>> ListDomainsAsync()
        {
            ThrowIfDisposed();
            // The source's domains are turned into a builder so the system entry can be removed
            // before the collection is rebuilt.
            var builder = (await _configurationSource.GetAllConfigurationDomainsAsync().ConfigureAwait(false))
                .BuildUpon();
            _ = builder.Remove(SystemDomainId);
            // Domains are sorted by DomainId with the default string comparer and decorated the
            // same way as in TryGetDomainAsync; Select is deferred, so decoration and the reader
            // creation it triggers happen when the caller enumerates, and again on each
            // enumeration.
            return builder.Build()
                .Values
                .OrderBy(x => x.DomainId)
                .Select(DecorateConfigurationDomain);
        }

        /// <inheritdoc/>
        public async Task<(bool found, IConfigurationDomain domain)> TryGetDomainAsync(string domainId)
        {
            // The ternary chooses among three cases: null or empty gives (false, null) without
            // touching the source, an ID recognised by ConfigurationDomain.IsSystem gives the
            // built-in system domain, and any other ID is looked up in the source.
            ThrowIfDisposed();
            (bool found, IConfigurationDomain domain) res = string.IsNullOrEmpty(domainId)
                ? (found: false, domain: null)
                : ConfigurationDomain.IsSystem(domainId)
                    ? (found: true, domain: ConfigurationDomain.System)
                    : await _configurationSource.TryGetConfigurationDomainAsync(domainId).ConfigureAwait(false);
            if (res.found)
            {
                // Only found domains are wrapped, so a miss returns the null domain unchanged; the
                // wrapper receives a reader with system fallback enabled and the manager's default
                // culture.
                res.domain = DecorateConfigurationDomain(res.domain);
            }
            return res;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(disposing: true);
            // Dispose(true) has already run, so the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc/>
        public void Reset()
        {
            ThrowIfDisposed();
            // Resetting the source is optional: sources not implementing IResettable are left
            // alone and only the event is raised.
            if (_configurationSource is IResettable resettable)
            {
                resettable.Reset();
            }
            // The async event is waited on synchronously, so Reset returns only after
            // ResetConfigurationManagerAsync completes, and any exception it throws is rethrown
            // here.
            _events.ResetConfigurationManagerAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <inheritdoc/>
        public void Reset(string domainId)
        {
            ThrowIfDisposed();
            if (_configurationSource is IResettable resettable)
            {
                resettable.Reset(domainId);
            }
            // Same order as the parameterless overload, source first and then the domain-specific
            // event; domainId is passed through unchecked, so a null or empty value reaches both.
            _events.ResetConfigurationManagerForDomainAsync(domainId).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// Throws an exception if called after manager has been disposed.
        /// </summary>
        protected virtual void ThrowIfDisposed()
        {
            if (_disposed)
            {
                // The message uses the runtime type, so a subclass reports its own name.
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="ConfigurationManager"/> and optionally releases
        /// the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release
        /// only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            // Only the flag changes; later calls return early, and from then on every guarded
            // member throws ObjectDisposedException.
            _disposed = true;
        }

        #endregion Protected methods

        #region Private methods

        private IConfigurationDomain DecorateConfigurationDomain(IConfigurationDomain domain)
        {
            // Called for every found or listed domain, so each one gets a fresh reader from the
            // factory with systemFallback true and no culture override.
            return new LazyGetPropertiesConfigurationDomain(domain, GetReader(domain, true));
        }

        private ICultureProvider GetCultureProvider(CultureInfo culture = null)
        {
            // An explicit culture is wrapped into a new provider on each call; null keeps the
            // injected provider.
            return culture is null ? _cultureProvider : CultureProvider.From(culture);
        }

        private IConfigurationReader GetReader(IConfigurationDomain domain, bool systemFallback, CultureInfo culture = null)
        {
            if (domain is null)
            {
                throw new ArgumentNullException(nameof(domain));
            }
            // Readers and writers are both given the same injected source, so they work against
            // one backing store per manager.
            return _readerFactory.Create(domain, _configurationSource, GetCultureProvider(culture), systemFallback);
        }

        private IConfigurationWriter GetWriter(IConfigurationDomain domain)
        {
            if (domain is null)
            {
                throw new ArgumentNullException(nameof(domain));
            }
            return _writerFactory.Create(domain, _configurationSource);
        }

        #endregion Private methods

        #region Private fields

        /// <summary>
        /// Set once in the constructor and never replaced; _disposed is the only state that changes
        /// after construction.
        /// </summary>
        private readonly IApplicationKeyProvider _applicationKeyProvider;
        private readonly IConfigurationReaderFactory _readerFactory;
        private readonly IConfigurationWriterFactory _writerFactory;
        private readonly IConfigurationSource _configurationSource;
        private readonly IUserConfigurationSource _userConfigurationSource;
        private readonly ICultureProvider _cultureProvider;
        private readonly IResetEvents _events;
        private bool _disposed;

        #endregion Private fields
    }
}
