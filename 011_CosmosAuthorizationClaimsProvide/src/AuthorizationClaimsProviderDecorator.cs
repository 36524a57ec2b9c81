/*
 * Base class for wrappers around another claims provider: subclasses override GetAsync and call
 * base.GetAsync to reach the wrapped provider unchanged.
 */
using System.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    public class AuthorizationClaimsProviderDecorator : IAuthorizationClaimsProvider
    {
        private readonly IAuthorizationClaimsProvider _claimsProvider;

        /// <summary>
        /// Protected, so only subclasses create instances. A null inner provider is rejected
        /// immediately.
        /// </summary>
        protected AuthorizationClaimsProviderDecorator(IAuthorizationClaimsProvider claimsProvider)
        {
            _claimsProvider = claimsProvider ??
                              throw new ArgumentNullException(nameof(claimsProvider));
        }

        public virtual Task<IEnumerable<Claim>> GetAsync(ClaimsIdentity identity, AuthorizationContext context)
        {
            return _claimsProvider.GetAsync(identity, context);
        }
    }
}
