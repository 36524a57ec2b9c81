using Velletec.Security.Principal.Abstractions;
using System.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// An <see cref="IAuthorizationClaimsProvider"/> that stores <see cref="ClaimsIdentity"/>
    /// in to a <see cref="IPrincipalAccessor"/>.
    /// </summary>
    public class StoreIdentityInAccessor : AuthorizationClaimsProviderDecorator
    {
        private readonly IPrincipalAccessor _principalAccessor;

        /// <summary>
        /// Initializes a new instance of <see cref="StoreIdentityInAccessor"/>.
        /// </summary>
        /// <param name="claimsProvider"></param>
        /// <param name="principalAccessor"></param>
        public StoreIdentityInAccessor(
            IAuthorizationClaimsProvider claimsProvider,
            IPrincipalAccessor? principalAccessor = null)
            : base(claimsProvider)
        {
            _principalAccessor = principalAccessor ?? NullPrincipalAccessor.Instance;
        }

        /// <inheritdoc />
        public override Task<IEnumerable<Claim>> GetAsync(ClaimsIdentity identity, AuthorizationContext context)
        {
            // The principal is set before the inner provider runs, so that provider can read it.
            // It wraps the identity passed in, not a copy.
            _principalAccessor.Principal = new ClaimsPrincipal(identity);

            return base.GetAsync(identity, context);
        }
    }
}
