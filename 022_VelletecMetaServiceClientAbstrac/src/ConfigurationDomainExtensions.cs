namespace Velletec.MetaService.Client.Abstractions
{
    using System;

    /// <summary>
    /// Provides extensions for <see cref="IConfigurationDomain"/>.
    /// </summary>
    public static class ConfigurationDomainExtensions
    {
        /// <summary>
        /// Determines whether the domain is the system domain ("*").
        /// </summary>
        /// <param name="domain">Specifies the domain.</param>
        /// <returns><c>true</c> if the domain is the system domain.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="domain"/> is <c>null</c>.</exception>
        public static bool IsSystem(this IConfigurationDomain domain)
        {
            if (domain == null)
            {
                throw new ArgumentNullException(nameof(domain));
            }

            return domain.DomainId.IsSystemDomainId();
        }
    }
}
