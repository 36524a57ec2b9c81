using Cosmos.Authorization.TSS.Client;
using System.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// An <see cref="IAuthorizationClaimsProvider"/> that get claims from TSS.
    /// </summary>
    public class TssClaimsProvider : IAuthorizationClaimsProvider
    {
        private readonly ITssAuthorizationReader _tssAuthorizationReader;

        /// <summary>
        /// Initializes a new instance of <see cref="TssClaimsProvider"/>.
        /// </summary>
        /// <param name="tssAuthorizationReader"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public TssClaimsProvider(ITssAuthorizationReader tssAuthorizationReader)
        {
            ArgumentNullException.ThrowIfNull(tssAuthorizationReader, nameof(tssAuthorizationReader));
            _tssAuthorizationReader = tssAuthorizationReader;
        }

        /// <summary>
        /// Returns a collection of claims for an <see cref="ClaimsIdentity"/>.
        /// </summary>
        /// <param name="claimsIdentity"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task<IEnumerable<Claim>> GetAsync(ClaimsIdentity claimsIdentity, AuthorizationContext context)
        {
            if (claimsIdentity is null)
            {
                throw new ArgumentNullException(nameof(claimsIdentity));
            }

            // The context is passed through unchecked and may be null.
            return await _tssAuthorizationReader.GetClaimsAsync(claimsIdentity, context);
        }
    }
}
