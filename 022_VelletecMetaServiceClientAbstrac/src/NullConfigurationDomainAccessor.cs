namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// An implementation of <see cref="IConfigurationDomainAccessor"/> interface that does nothing.
    /// </summary>
    public class NullConfigurationDomainAccessor : IConfigurationDomainAccessor
    {
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <value>The <see cref="IConfigurationDomainAccessor"/> instance that does nothing.</value>
        public static IConfigurationDomainAccessor Instance { get; } = new NullConfigurationDomainAccessor();

        /// <summary>
        /// Initializes a new instance of the <see cref="NullConfigurationDomainAccessor"/> class.
        /// </summary>
        private NullConfigurationDomainAccessor()
        {
        }

        /// <summary>
        /// Gets or sets the domain information.
        /// </summary>
        /// <value>A <b>null</b> value.</value>
        public IConfigurationDomain Domain { get => null; set => _ = value; }
    }
}
