namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// Resolves the ID of the configuration domain this client works for.
    /// </summary>
    public interface IConfigurationDomainIdProvider
    {
        /// <summary>
        /// Tries to get the domain ID.
        /// </summary>
        /// <param name="domainId">When this method returns, contains the resolved domain ID, or <c>null</c>.</param>
        /// <returns>The value indicating whether the domain ID was resolved.</returns>
        bool TryGet(out string domainId);
    }
}
