using System.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// Represents a contract for retrieving claims for a identity.
    /// </summary>
    public interface IAuthorizationClaimsProvider
    {
        /// <summary>
        /// Returns a collection of claims for an <see cref="ClaimsIdentity"/>.
        /// </summary>
        /// <param name="identity"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        Task<IEnumerable<Claim>> GetAsync(ClaimsIdentity identity, AuthorizationContext context);
    }
}
