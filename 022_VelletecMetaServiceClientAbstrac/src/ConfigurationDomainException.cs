namespace Velletec.MetaService.Client.Abstractions
{
    using System;

    /// <summary>
    /// Represents an error about a configuration domain.
    /// </summary>
    public class ConfigurationDomainException : ArgumentException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationDomainException"/> class.
        /// </summary>
        /// <param name="message">Specifies the exception message.</param>
        public ConfigurationDomainException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationDomainException"/> class.
        /// </summary>
        /// <param name="message">Specifies the exception message.</param>
        /// <param name="paramName">Specifies the name of the parameter that caused the exception.</param>
        public ConfigurationDomainException(string message, string paramName)
            : base(message, paramName)
        {
        }
    }
}
