namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// Provides 'constant' service that resolves the <see cref="IConfigurationDomain"/> instance as configured.
    /// </summary>
    public class ConstantConfigurationDomainProvider : IConfigurationDomainProvider
    {
        private readonly IConfigurationDomain _domain;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstantConfigurationDomainProvider"/> class.
        /// </summary>
        /// <param name="domain">Specifies the <see cref="IConfigurationDomain"/> instance to resolve.</param>
        public ConstantConfigurationDomainProvider(IConfigurationDomain domain)
        {
            // A null domain is accepted; TryGet then reports false instead of the constructor
            // throwing.
            _domain = domain;
        }

        /// <summary>
        /// Tries to get the <see cref="IConfigurationDomain"/> implementation.
        /// </summary>
        /// <param name="domain">When this method returns, contains the <see cref="IConfigurationDomain"/> instance that represents the configuration domain that is configured for this client.</param>
        /// <returns>The <see cref="bool"/> value indicating whether the <see cref="IConfigurationDomain"/> instance was resolved through this provider.</returns>
        public bool TryGet(out IConfigurationDomain domain)
        {
            // Assigned before the check, so on failure the out value is null.
            domain = _domain;
            // Success means only that a domain was given to the constructor; its contents are
            // never checked.
            return domain != null;
        }
    }
}
