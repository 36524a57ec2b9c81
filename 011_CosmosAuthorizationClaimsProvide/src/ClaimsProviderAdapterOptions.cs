using Velletec.Security.Authentication.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// Contains options for <see cref="ClaimsProviderAdapter"/>.
    /// </summary>
    public class ClaimsProviderAdapterOptions
    {
        /// <summary>
        /// Gets the collection of <see cref="IClaimAction"/>.
        /// </summary>
        public ClaimActionCollection ClaimActions { get; } = new DefaultClaimActionCollection();
    }
}
