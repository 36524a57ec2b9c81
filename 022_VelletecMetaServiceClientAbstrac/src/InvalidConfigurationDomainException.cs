namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// Represents an invalid configuration domain.
    /// </summary>
    public class InvalidConfigurationDomainException : ConfigurationDomainException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidConfigurationDomainException"/> class.
        /// </summary>
        public InvalidConfigurationDomainException()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidConfigurationDomainException"/> class.
        /// </summary>
        /// <param name="domainId">Specifies the domain ID configured.</param>
        public InvalidConfigurationDomainException(string domainId)
            : this("Invalid configuration domain.", domainId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidConfigurationDomainException"/> class.
        /// </summary>
        /// <param name="message">Specifies the exception message.</param>
        /// <param name="domainId">Specifies the domain ID configured.</param>
        public InvalidConfigurationDomainException(string message, string domainId)
            : base(message)
        {
            // A null domain ID is allowed; the parameterless constructor passes null.
            DomainId = domainId;
        }

        /// <summary>
        /// Gets the domain ID configured.
        /// </summary>
        public string DomainId { get; }
    }
}
