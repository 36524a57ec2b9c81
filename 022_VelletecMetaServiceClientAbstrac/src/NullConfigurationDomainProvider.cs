namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// An implementation of <see cref="IConfigurationDomainProvider"/> interface that does nothing.
    /// </summary>
    public class NullConfigurationDomainProvider : IConfigurationDomainProvider
    {
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <value>The <see cref="IConfigurationDomainProvider"/> instance that does nothing.</value>
        public static IConfigurationDomainProvider Instance { get; } = new NullConfigurationDomainProvider();

        /// <summary>
        /// Initializes a new instance of the <see cref="NullConfigurationDomainProvider"/> class.
        /// </summary>
        private NullConfigurationDomainProvider()
        {
        }

        /// <summary>
        /// Tries to get the <see cref="IConfigurationDomain"/> implementation with no effects.
        /// </summary>
        /// <param name="domain">The <b>null</b> value.</param>
        /// <returns>Always <c>false</c>.</returns>
        public bool TryGet(out IConfigurationDomain domain)
        {
            // Resolution always fails with a null domain, so it acts as a neutral entry in
            // MultipleConfigurationDomainProvider.
            domain = null;
            return false;
        }
    }
}
