/*
 * Wraps an inner configuration manager that a subclass builds through CreateManager, and forwards
 * every property, lookup and reset to it. The inner manager is created lazily on first use, so a
 * decorator that is never queried never builds one. Each forwarded member first checks the
 * disposed flag and throws ObjectDisposedException once Dispose has run. Disposal is passed on to
 * the inner manager only when it was actually created.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Globalization;
using Velletec.MetaService.Client.Abstractions;

#pragma warning disable IDE0063 // Use simple 'using' statement
#pragma warning disable IDE0130 // Namespace does not match folder structure
namespace Velletec.MetaService.Client
{
    internal abstract class AbstractConfigurationManagerDecorator : IConfigurationManager, IDisposable, IResettable
    {
        /// <summary>
        /// Default Lazy mode lets only one thread run CreateManager, so concurrent first calls
        /// share a single inner manager.
        /// </summary>
        private readonly Lazy<IConfigurationManager> _manager;
        private bool _disposed;

        protected abstract IConfigurationManager CreateManager();

        protected AbstractConfigurationManagerDecorator()
        {
            // Only the delegate is stored here, so the abstract factory runs on first Value
            // access, after the subclass constructor has finished.
            _manager = new Lazy<IConfigurationManager>(CreateManager);
        }

        /// <summary>
        /// Passes false so finalization never touches the inner manager, which may already be
        /// finalized.
        /// </summary>
        ~AbstractConfigurationManagerDecorator()
        {
            Dispose(false);
        }

        public virtual string ApplicationKey
        {
            get
            {
                ThrowIfDisposed();
                return _manager.Value.ApplicationKey;
            }
        }

        public virtual string SystemDomainId
        {
            get
            {
                ThrowIfDisposed();
                return _manager.Value.SystemDomainId;
            }
        }

        public virtual Task<IConfigurationDomain> GetDomainAsync(string domainId)
        {
            ThrowIfDisposed();
            return _manager.Value.GetDomainAsync(domainId);
        }

        public virtual Task<IConfigurationReader> GetReaderAsync(string domainId, bool systemFallback, CultureInfo? culture = null)
        {
            ThrowIfDisposed();
            return _manager.Value.GetReaderAsync(domainId, systemFallback, culture);
        }

        public virtual Task<IUserConfiguration> GetUserConfigurationAsync(string domainId, string userId, string? context = null)
        {
            ThrowIfDisposed();
            return _manager.Value.GetUserConfigurationAsync(domainId, userId, context);
        }

        public virtual Task<IConfigurationWriter> GetWriterAsync(string domainId)
        {
            ThrowIfDisposed();
            return _manager.Value.GetWriterAsync(domainId);
        }

        public virtual Task<IEnumerable<IConfigurationDomain>> ListDomainsAsync()
        {
            ThrowIfDisposed();
            return _manager.Value.ListDomainsAsync();
        }

        public virtual Task<(bool, IConfigurationDomain?)> TryGetDomainAsync(string domainId)
        {
            ThrowIfDisposed();
            return _manager.Value.TryGetDomainAsync(domainId);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Reset()
        {
            ThrowIfDisposed();
            _manager.Value.Reset();
        }

        public virtual void Reset(string domainId)
        {
            ThrowIfDisposed();
            _manager.Value.Reset(domainId);
        }

        /// <summary>
        /// Virtual so subclasses can add their own checks to the guard every forwarded member runs
        /// first.
        /// </summary>
        protected virtual void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls return early, so the inner manager is disposed at most once.
            if (_disposed)
            {
                return;
            }

            // Checking IsValueCreated avoids building a manager just to dispose it.
            if (disposing && _manager.IsValueCreated)
            {
                _manager.Value.Dispose();
            }

            // Set even when no manager was created, so later member calls still throw.
            _disposed = true;
        }
    }
}
