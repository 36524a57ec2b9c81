namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// Holds the configuration domain of the current flow (e.g. the current HTTP request).
    /// </summary>
    public interface IConfigurationDomainAccessor
    {
        /// <summary>
        /// Gets or sets the current domain.
        /// </summary>
        IConfigurationDomain Domain { get; set; }
    }
}
