namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// Always resolves the system domain ID ("*").
    /// </summary>
    public class SystemConfigurationDomainIdProvider : IConfigurationDomainIdProvider
    {
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static IConfigurationDomainIdProvider Instance { get; } = new SystemConfigurationDomainIdProvider();

        private SystemConfigurationDomainIdProvider()
        {
        }

        /// <inheritdoc/>
        public bool TryGet(out string domainId)
        {
            domainId = DomainId.SystemId;
            return true;
        }
    }
}
