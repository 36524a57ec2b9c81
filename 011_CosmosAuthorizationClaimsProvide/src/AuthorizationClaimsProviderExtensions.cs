/*
 * Adds a GetAsync overload without a context that forwards AuthorizationContext.Empty. Checking
 * the identity is left to the provider.
 */
using System.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    public static class AuthorizationClaimsProviderExtensions
    {
        public static Task<IEnumerable<Claim>> GetAsync(this IAuthorizationClaimsProvider claimsProvider, ClaimsIdentity identity)
        {
            if (claimsProvider == null)
            {
                throw new ArgumentNullException(nameof(claimsProvider));
            }

            return claimsProvider.GetAsync(identity, AuthorizationContext.Empty);
        }
    }
}
