namespace Velletec.MetaService.Client.Abstractions
{
    using System.Globalization;

    /// <summary>
    /// A configuration domain (tenant); the system domain has the ID "*".
    /// </summary>
    public interface IConfigurationDomain
    {
        /// <summary>
        /// Gets the domain ID.
        /// </summary>
        string DomainId { get; }

        /// <summary>
        /// Gets the cloud domain ID (the domain's value of <c>Common.Domain.CloudId</c>).
        /// </summary>
        string CloudDomainId { get; }

        /// <summary>
        /// Gets the default culture of the domain (the domain's value of <c>Common.Culture.DefaultCulture</c>).
        /// </summary>
        CultureInfo DefaultCulture { get; }
    }
}
