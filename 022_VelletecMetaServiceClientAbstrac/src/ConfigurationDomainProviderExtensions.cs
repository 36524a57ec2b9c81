namespace Velletec.MetaService.Client.Abstractions
{
    using System;

    /// <summary>
    /// Provides extensions for <see cref="IConfigurationDomainProvider"/> and <see cref="IConfigurationDomainIdProvider"/>.
    /// </summary>
    public static class ConfigurationDomainProviderExtensions
    {
        /// <summary>
        /// Gets the domain.
        /// </summary>
        /// <param name="provider">Specifies the provider.</param>
        /// <returns>The resolved domain.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="provider"/> is <c>null</c>.</exception>
        /// <exception cref="InvalidConfigurationDomainException">No domain could be resolved.</exception>
        public static IConfigurationDomain Get(this IConfigurationDomainProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            if (!provider.TryGet(out var domain) || domain == null)
            {
                throw new InvalidConfigurationDomainException("No configuration domain could be resolved.", null);
            }

            return domain;
        }

        /// <summary>
        /// Gets the domain, or <c>null</c> when none could be resolved.
        /// </summary>
        /// <param name="provider">Specifies the provider.</param>
        /// <returns>The resolved domain or <c>null</c>.</returns>
        public static IConfigurationDomain GetOrDefault(this IConfigurationDomainProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            return provider.TryGet(out var domain) ? domain : null;
        }

        /// <summary>
        /// Gets the domain ID.
        /// </summary>
        /// <param name="provider">Specifies the provider.</param>
        /// <returns>The resolved domain ID.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="provider"/> is <c>null</c>.</exception>
        /// <exception cref="InvalidConfigurationDomainException">No domain ID could be resolved.</exception>
        public static string Get(this IConfigurationDomainIdProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            if (!provider.TryGet(out var domainId) || string.IsNullOrEmpty(domainId))
            {
                throw new InvalidConfigurationDomainException("No configuration domain ID could be resolved.", domainId);
            }

            return domainId;
        }

        /// <summary>
        /// Gets the domain ID, or <c>null</c> when none could be resolved.
        /// </summary>
        /// <param name="provider">Specifies the provider.</param>
        /// <returns>The resolved domain ID or <c>null</c>.</returns>
        public static string GetOrDefault(this IConfigurationDomainIdProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            return provider.TryGet(out var domainId) && !string.IsNullOrEmpty(domainId) ? domainId : null;
        }

        /// <summary>
        /// Gets the domain ID, or the system domain ID ("*") when none could be resolved.
        /// </summary>
        /// <param name="provider">Specifies the provider.</param>
        /// <returns>The resolved domain ID or "*".</returns>
        public static string GetOrSystem(this IConfigurationDomainIdProvider provider)
        {
            return provider.GetOrDefault() ?? DomainId.SystemId;
        }
    }
}
