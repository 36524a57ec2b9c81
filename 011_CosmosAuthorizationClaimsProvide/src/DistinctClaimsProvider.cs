using Velletec.Security.Claims;
using System.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// An <see cref="IAuthorizationClaimsProvider"/> that distinct claims from another provider.
    /// </summary>
    public class DistinctClaimsProvider : AuthorizationClaimsProviderDecorator
    {
        private readonly IEqualityComparer<Claim> _claimComparer;

        /// <summary>
        /// Initializes a new instance of <see cref="DistinctClaimsProvider"/>.
        /// </summary>
        public DistinctClaimsProvider(
            IAuthorizationClaimsProvider claimsProvider,
            IEqualityComparer<Claim>? claimComparer = null)
            : base(claimsProvider)
        {
            _claimComparer = claimComparer ?? ClaimEqualityComparer.TypeAndValue;
        }

        /// <inheritdoc />
        public override async Task<IEnumerable<Claim>> GetAsync(ClaimsIdentity identity, AuthorizationContext context)
        {
            var claims = await base.GetAsync(identity, context);
            // Distinct runs lazily, so the comparer is applied each time the result is enumerated.
            // When duplicates match, the first one in source order is kept.
            return claims.Distinct(_claimComparer);
        }
    }
}
