using Velletec.Security.Claims;
using System.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// An <see cref="IAuthorizationClaimsProvider"/> that combines much claims provider.
    /// </summary>
    public class CombineClaimsProvider : IAuthorizationClaimsProvider
    {
        private readonly IEqualityComparer<Claim> _claimComparer;
        private readonly IList<IAuthorizationClaimsProvider> _claimsProviders;

        /// <summary>
        /// Initializes a new instance of <see cref="CombineClaimsProvider"/>.
        /// </summary>
        /// <param name="claimsProviders"></param>
        /// <param name="claimComparer"></param>
        public CombineClaimsProvider(
            IEnumerable<IAuthorizationClaimsProvider> claimsProviders,
            IEqualityComparer<Claim>? claimComparer = null)
        {
            _claimsProviders = claimsProviders.ToList();
            _claimComparer = claimComparer ?? ClaimEqualityComparer.TypeAndValue;
        }

        /// <summary>
        /// Returns a collection of claims for an <see cref="ClaimsIdentity"/>.
        /// </summary>
        /// <param name="identity"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task<IEnumerable<Claim>> GetAsync(ClaimsIdentity identity, AuthorizationContext context)
        {
            // The set drops claims that are equal under the comparer. With type-and-value, two
            // "role=admin" claims from different issuers become one, and the first one added is
            // kept.
            var combinedClaims = new HashSet<Claim>(_claimComparer);

            // Providers run one after another in list order, not in parallel. An exception from
            // any provider fails the whole call.
            foreach (var claimsProvider in _claimsProviders)
            {
                var claims = await claimsProvider.GetAsync(identity, context);
                combinedClaims.UnionWith(claims);
            }

            // Returns a HashSet, so callers must not rely on the order of the claims.
            return combinedClaims;
        }
    }
}
