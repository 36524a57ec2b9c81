namespace Velletec.MetaService.Client.Abstractions
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides short and synchronous forms of the <see cref="IConfigurationManager"/> members.
    /// Readers got through these forms fall back to system ("*") values, except the system reader itself.
    /// </summary>
    public static class ConfigurationManagerExtensions
    {
        /// <summary>
        /// Gets a reader of the system domain ("*").
        /// </summary>
        public static Task<IConfigurationReader> GetSystemReaderAsync(this IConfigurationManager manager)
        {
            return NotNull(manager).GetReaderAsync(manager.SystemDomainId, false);
        }

        /// <summary>
        /// Gets a reader of the system domain ("*").
        /// </summary>
        public static IConfigurationReader GetSystemReader(this IConfigurationManager manager)
        {
            return Wait(manager.GetSystemReaderAsync());
        }

        /// <summary>
        /// Gets a reader of a domain, falling back to system values.
        /// </summary>
        public static Task<IConfigurationReader> GetReaderAsync(this IConfigurationManager manager, string domainId)
        {
            return NotNull(manager).GetReaderAsync(domainId, true);
        }

        /// <summary>
        /// Gets a reader of a domain for a culture, falling back to system values.
        /// </summary>
        public static Task<IConfigurationReader> GetReaderAsync(this IConfigurationManager manager, string domainId, CultureInfo culture)
        {
            return NotNull(manager).GetReaderAsync(domainId, true, culture);
        }

        /// <summary>
        /// Gets a reader of a domain, falling back to system values.
        /// </summary>
        public static Task<IConfigurationReader> GetReaderAsync(this IConfigurationManager manager, IConfigurationDomain domain)
        {
            if (domain == null)
            {
                throw new ArgumentNullException(nameof(domain));
            }

            return NotNull(manager).GetReaderAsync(domain.DomainId, true);
        }

        /// <summary>
        /// Gets a reader of a domain, falling back to system values.
        /// </summary>
        public static IConfigurationReader GetReader(this IConfigurationManager manager, string domainId)
        {
            return Wait(manager.GetReaderAsync(domainId));
        }

        /// <summary>
        /// Gets a writer of a domain.
        /// </summary>
        public static IConfigurationWriter GetWriter(this IConfigurationManager manager, string domainId)
        {
            return Wait(NotNull(manager).GetWriterAsync(domainId));
        }

        /// <summary>
        /// Gets a writer of a domain.
        /// </summary>
        public static IConfigurationWriter GetWriter(this IConfigurationManager manager, IConfigurationDomain domain)
        {
            if (domain == null)
            {
                throw new ArgumentNullException(nameof(domain));
            }

            return manager.GetWriter(domain.DomainId);
        }

        /// <summary>
        /// Gets a writer of the system domain ("*").
        /// </summary>
        public static Task<IConfigurationWriter> GetSystemWriterAsync(this IConfigurationManager manager)
        {
            return NotNull(manager).GetWriterAsync(manager.SystemDomainId);
        }

        /// <summary>
        /// Lists the domains (without the system domain).
        /// </summary>
        public static IEnumerable<IConfigurationDomain> ListDomains(this IConfigurationManager manager)
        {
            return Wait(NotNull(manager).ListDomainsAsync());
        }

        /// <summary>
        /// Tries to get a domain.
        /// </summary>
        public static bool TryGetDomain(this IConfigurationManager manager, string domainId, out IConfigurationDomain domain)
        {
            bool found;
            (found, domain) = Wait(NotNull(manager).TryGetDomainAsync(domainId));
            return found;
        }

        /// <summary>
        /// Gets the system domain ("*").
        /// </summary>
        public static Task<IConfigurationDomain> GetSystemDomainAsync(this IConfigurationManager manager)
        {
            return NotNull(manager).GetDomainAsync(manager.SystemDomainId);
        }

        private static IConfigurationManager NotNull(IConfigurationManager manager) => manager ?? throw new ArgumentNullException(nameof(manager));

        private static T Wait<T>(Task<T> task) => task.ConfigureAwait(false).GetAwaiter().GetResult();
    }
}
