using Microsoft.Extensions.Options;
using System.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// An implementation of <see cref="IAuthorizationClaimsProvider"/>
    /// that returns claims in <see cref="ClaimsIdentity.Claims"/>.
    /// </summary>
    public class IdentityClaimsProvider : IAuthorizationClaimsProvider
    {
        private readonly IdentityClaimsProviderOptions _options;

        /// <summary>
        /// Initializes a new instance of <see cref="IdentityClaimsProvider"/>.
        /// </summary>
        /// <param name="options"></param>
        public IdentityClaimsProvider(IOptions<IdentityClaimsProviderOptions>? options = null)
        {
            // Without options, the default filter from IdentityClaimsProviderOptions is used.
            _options = options?.Value ?? new IdentityClaimsProviderOptions();
        }

        /// <inheritdoc />
        public Task<IEnumerable<Claim>> GetAsync(ClaimsIdentity identity, AuthorizationContext context)
        {
            if (identity is null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            // Null is passed through as the context; only the identity's own claims, filtered, are
            // returned.
            return Task.FromResult(
                _options.ClaimsFilter.Filter(identity.Claims));
        }
    }
}
