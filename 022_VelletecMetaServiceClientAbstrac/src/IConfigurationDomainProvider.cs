namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// Resolves the configuration domain this client works for.
    /// </summary>
    public interface IConfigurationDomainProvider
    {
        /// <summary>
        /// Tries to get the <see cref="IConfigurationDomain"/> instance.
        /// </summary>
        /// <param name="domain">When this method returns, contains the resolved domain, or <c>null</c>.</param>
        /// <returns>The value indicating whether the domain was resolved.</returns>
        bool TryGet(out IConfigurationDomain domain);
    }
}
