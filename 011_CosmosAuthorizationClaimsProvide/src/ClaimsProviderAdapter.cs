using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Velletec.Security.Authentication;
using Velletec.Security.Authentication.Claims;
using System.Security.Claims;
using Cosmos.AspNetCore.Http;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// An <see cref="IClaimsProvider"/> that adapts <see cref="IAuthorizationClaimsProvider"/>.
    /// </summary>
    public class ClaimsProviderAdapter
        : IClaimsProvider
    {
        private readonly IAuthorizationClaimsProvider _authorizationClaimsProvider;
        private readonly IHttpContextAccessor? _httpContextAccessor;
        private readonly ClaimActionCollection _claimActions;

        /// <summary>
        /// Initializes a new instance of <see cref="ClaimsProviderAdapter"/>.
        /// </summary>
        /// <param name="authorizationClaimsProvider"></param>
        /// <param name="httpContextAccessor"></param>
        /// <param name="options"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public ClaimsProviderAdapter(
            IAuthorizationClaimsProvider authorizationClaimsProvider,
            IHttpContextAccessor? httpContextAccessor = null,
            IOptions<ClaimsProviderAdapterOptions>? options = null)
        {
            _authorizationClaimsProvider = authorizationClaimsProvider
                ?? throw new ArgumentNullException(nameof(authorizationClaimsProvider));

            _httpContextAccessor = httpContextAccessor;

            // Without options the default action collection is used, so the adapter still maps
            // claims when no options are registered.
            var claimsProviderAdapterOptions = options?.Value ?? new ClaimsProviderAdapterOptions();
            _claimActions = claimsProviderAdapterOptions.ClaimActions;
        }

        /// <summary>
        /// Returns a collection of claims for a token.
        /// </summary>
        /// <param name="token">The <see cref="IIdentityToken"/>.</param>
        /// <param name="issuer">The issuer of the <paramref name="token"/>.</param>
        /// <returns>A <see cref="IEnumerable{Claim}"/> in an <see cref="Task"/> representing the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public Task<IEnumerable<Claim>> GetAsync(IIdentityToken token, string issuer)
        {
            if (token is null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            // Without an HTTP context (no accessor, or a call outside a request) an empty context
            // is used, so the role below still reaches the provider.
            var authorizationContext = _httpContextAccessor?.HttpContext?
                .GetAuthorizationContext()
                ?? AuthorizationContext.Empty;

            // Add role from token
            var firstRole = token.Roles.FirstOrDefault();
            // A role already set in the authorization context wins over the token. Only the first
            // token role is carried; any others are dropped.
            if (!authorizationContext.ContainsKey("role")
                && !string.IsNullOrEmpty(firstRole))
            {
                // This writes into the context taken from the HTTP context, not a copy made here,
                // so the role stays on that context for later readers in the same request.
                authorizationContext["role"] = firstRole;
            }

            // Call claims provider
            var claimsIdentity = new ClaimsIdentity();
            // The claim actions build a fresh identity from the token and issuer, so the provider
            // only sees claims those actions map, not the caller's identity.
            _claimActions.Run(claimsIdentity, token, issuer);
            return _authorizationClaimsProvider.GetAsync(
                claimsIdentity, authorizationContext);
        }
    }
}
