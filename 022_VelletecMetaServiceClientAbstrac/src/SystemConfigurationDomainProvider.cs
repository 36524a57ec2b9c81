namespace Velletec.MetaService.Client.Abstractions
{
    using System;

    /// <summary>
    /// Resolves the system domain ("*") through an <see cref="IConfigurationManager"/>.
    /// </summary>
    public class SystemConfigurationDomainProvider : IConfigurationDomainProvider
    {
        private readonly IConfigurationManager _configurationManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemConfigurationDomainProvider"/> class.
        /// </summary>
        /// <param name="configurationManager">Specifies the configuration manager.</param>
        public SystemConfigurationDomainProvider(IConfigurationManager configurationManager)
        {
            _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
        }

        /// <inheritdoc/>
        public bool TryGet(out IConfigurationDomain domain)
        {
            return _configurationManager.TryGetDomain(_configurationManager.SystemDomainId, out domain);
        }
    }
}
