namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// An implementation of <see cref="IConfigurationDomainIdProvider"/> interface that does nothing.
    /// </summary>
    public class NullConfigurationDomainIdProvider : IConfigurationDomainIdProvider
    {
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <value>The <see cref="IConfigurationDomainIdProvider"/> instance that does nothing.</value>
        public static IConfigurationDomainIdProvider Instance { get; } = new NullConfigurationDomainIdProvider();

        /// <summary>
        /// Initializes a new instance of the <see cref="NullConfigurationDomainIdProvider"/> class.
        /// </summary>
        private NullConfigurationDomainIdProvider()
        {
        }

        /// <summary>
        /// Tries to resolve the instance with no effects.
        /// </summary>
        /// <param name="domainId">The <c>null</c> value.</param>
        /// <returns>Always <c>false</c>.</returns>
        public bool TryGet(out string domainId)
        {
            // Resolution always fails, so a caller must use its own fallback.
            domainId = null;
            return false;
        }
    }
}
