namespace Velletec.MetaService.Client.Abstractions
{
    using System;

    /// <summary>
    /// Resolves the domain held by an <see cref="IConfigurationDomainAccessor"/> (e.g. set per HTTP request).
    /// </summary>
    public class AccessorConfigurationDomainProvider : IConfigurationDomainProvider
    {
        private readonly IConfigurationDomainAccessor _domainAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessorConfigurationDomainProvider"/> class.
        /// </summary>
        /// <param name="domainAccessor">Specifies the accessor to read the domain from.</param>
        public AccessorConfigurationDomainProvider(IConfigurationDomainAccessor domainAccessor)
        {
            _domainAccessor = domainAccessor ?? throw new ArgumentNullException(nameof(domainAccessor));
        }

        /// <inheritdoc/>
        public bool TryGet(out IConfigurationDomain domain)
        {
            // Read on every call, so a domain set later by the accessor is seen at once.
            domain = _domainAccessor.Domain;
            return domain != null;
        }
    }
}
