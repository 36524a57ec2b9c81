namespace Velletec.MetaService.Client.Abstractions
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides value of identification of the configuration domain for this client based on various source.
    /// </summary>
    public class MultipleConfigurationDomainProvider : IConfigurationDomainProvider
    {
        /// <summary>
        /// Null providers are dropped at construction, so TryGet never calls through a null.
        /// </summary>
        private static bool NotNull(IConfigurationDomainProvider domainProvider) => domainProvider != null;

        private readonly IReadOnlyList<IConfigurationDomainProvider> _domainProviders;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultipleConfigurationDomainProvider"/> class.
        /// </summary>
        /// <param name="domainProviders">Specifies the array of <see cref="IConfigurationDomainProvider"/> instance to enumerate.</param>
        public MultipleConfigurationDomainProvider(params IConfigurationDomainProvider[] domainProviders) => _domainProviders = new List<IConfigurationDomainProvider>((domainProviders ?? Enumerable.Empty<IConfigurationDomainProvider>()).Where(NotNull));

        /// <summary>
        /// Tries to get the <see cref="IConfigurationDomain"/> implementation.
        /// </summary>
        /// <param name="domain">When this method returns, contains the <see cref="IConfigurationDomain"/> instance that represents the configuration domain that is configured for this client.</param>
        /// <returns>The <see cref="bool"/> value indicating whether the <see cref="IConfigurationDomain"/> instance was resolved through this provider.</returns>
        public bool TryGet(out IConfigurationDomain domain)
        {
            // Providers are tried in the order given, and the first success wins. Later providers
            // are not called once one succeeds.
            foreach (var provider in _domainProviders)
            {
                if (provider.TryGet(out domain))
                {
                    return true;
                }
            }

            // With no providers, or when all fail, the result is null and false.
            domain = null;
            return false;
        }
    }
}
