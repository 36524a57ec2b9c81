namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// Provides 'constant' service that resolves the domain ID as configured.
    /// </summary>
    public class ConstantConfigurationDomainIdProvider : IConfigurationDomainIdProvider
    {
        private readonly string _domainId;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstantConfigurationDomainIdProvider"/> class.
        /// </summary>
        /// <param name="domainId">Represents the domain ID instance.</param>
        public ConstantConfigurationDomainIdProvider(string domainId)
        {
            // No validation is done here; a null or empty ID is accepted and only shows up as a
            // false return from TryGet.
            _domainId = domainId;
        }


        /// <summary>
        /// Tries to resolve the instance.
        /// </summary>
        /// <param name="domainId">
        /// When this method returns, contains the string value that represents the domain ID as configured.
        /// </param>
        /// <returns>The value indicating whether the domain ID instance was resolved.</returns>
        public bool TryGet(out string domainId)
        {
            // The out value is the stored ID even when it is null or empty, so callers should rely
            // on the return value, not the out value.
            domainId = _domainId;
            // Both null and "" count as unresolved, which lets this provider be used for an
            // optional setting.
            return !string.IsNullOrEmpty(domainId);
        }
    }
}
