using Velletec.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// An <see cref="IAuthorizationClaimsProvider"/> that filters another <see cref="IAuthorizationClaimsProvider"/>.
    /// </summary>
    public class FilterClaimsProvider : AuthorizationClaimsProviderDecorator
    {
        private readonly ClaimsFilter _filter;

        /// <summary>
        /// Initializes a new instance of <see cref="FilterClaimsProvider"/>.
        /// </summary>
        /// <param name="claimsProvider"></param>
        /// <param name="filter"></param>
        public FilterClaimsProvider(
            IAuthorizationClaimsProvider claimsProvider,
            ClaimsFilter? filter = null)
            : base(claimsProvider)
        {
            _filter = filter ?? ClaimsFilter.NoFilter;
        }

        /// <inheritdoc />
        public override async Task<IEnumerable<System.Security.Claims.Claim>> GetAsync(System.Security.Claims.ClaimsIdentity identity, AuthorizationContext context)
        {
            var claims = await base.GetAsync(identity, context);

            // The result is materialized here, so the filter runs once per call and not again on
            // every enumeration.
            return _filter.Filter(claims)
                .ToList();
        }
    }
}
