using Velletec.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// Contains options for <see cref="IdentityClaimsProvider"/>.
    /// </summary>
    public class IdentityClaimsProviderOptions
    {
        private ClaimsFilter _claimsFilter;

        /// <summary>
        /// Initializes a new instance of <see cref="IdentityClaimsProviderOptions"/>.
        /// </summary>
        public IdentityClaimsProviderOptions()
        {
            // Defaults to the basic filter, so the provider never returns every identity claim
            // unless it is configured to.
            _claimsFilter = ClaimsFilter.BasicFilter;
        }

        /// <summary>
        /// Gets or sets <see cref="ClaimsFilter"/> for <see cref="IdentityClaimsProvider"/>.
        /// </summary>
        public ClaimsFilter ClaimsFilter
        {
            get => _claimsFilter;
            set => _claimsFilter = value
                ?? throw new ArgumentNullException(nameof(ClaimsFilter));
        }
    }
}
