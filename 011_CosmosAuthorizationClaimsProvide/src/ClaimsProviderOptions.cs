using Cosmos.Api.Client.ResourceAgent;
using Cosmos.Authorization.TSS.Client;
using Microsoft.Extensions.DependencyInjection;
using Velletec.Security.Claims;
using System.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// Contains options for the claims provider.
    /// </summary>
    public class ClaimsProviderOptions
    {
        private IEqualityComparer<Claim> _claimComparer;
        private ClaimsFilter _claimsFilter;

        /// <summary>
        /// Initializes a new instance of <see cref="ClaimsProviderOptions"/>.
        /// </summary>
        public ClaimsProviderOptions()
        {
            // Defaults: claims count as equal by type and value, and person-id claims are filtered
            // by the TSS filter.
            _claimComparer = ClaimEqualityComparer.TypeAndValue;
            _claimsFilter = TssPersonIdClaimsFilter.Instance;
            // The TSS provider is registered by default, so a cleared list removes it as well.
            // Further factories are appended after it.
            ClaimsProviderFactories.Add(CreateTssClaimsProvider);
        }

        /// <summary>
        /// Gets a list of <see cref="IAuthorizationClaimsProvider"/> factories.
        /// </summary>
        public IList<Func<IServiceProvider, IAuthorizationClaimsProvider>> ClaimsProviderFactories { get; } =
            new List<Func<IServiceProvider, IAuthorizationClaimsProvider>>();

        /// <summary>
        /// Gets or sets a value indicating whether to register claims provider
        /// as <c>Velletec.Security.Authentication.IClaimsProvider</c> service. Defaults to true.
        /// </summary>
        public bool UseAsVelletecClaimsProvider { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether to register cache claims provider
        /// as <c>Velletec.Security.Authentication.IClaimsProvider</c> service. Defaults to true.
        /// </summary>
        public bool UseCache { get; set; } = true;

        /// <summary>
        /// Gets or sets the <see cref="IEqualityComparer{Claim}"/>.
        /// </summary>
        public IEqualityComparer<Claim> ClaimComparer
        {
            get => _claimComparer;
            // Null is rejected so the comparer is never null for code that reads these options.
            set => _claimComparer = value
                ?? throw new ArgumentNullException(nameof(ClaimComparer));
        }

        /// <summary>
        /// Gets or sets the <see cref="ClaimsFilter"/> to filter claims.
        /// </summary>
        public ClaimsFilter ClaimsFilter
        {
            get => _claimsFilter;
            // Null is rejected so the filter is never null for code that reads these options.
            set => _claimsFilter = value
                ?? throw new ArgumentNullException(nameof(ClaimsFilter));
        }

        /// <summary>
        /// Gets or sets the <see cref="Realm"/>.
        /// </summary>
        public Realm? Realm { get; set; }

        /// <summary>
        /// Factory for EC Common API <see cref="IAuthorizationClaimsProvider"/>.
        /// </summary>
        public static IAuthorizationClaimsProvider CreateEcCommonApiClaimsProvider(IServiceProvider serviceProvider)
        {
            // This resolves the registered service instead of building one, so
            // EcCommonApiClaimsProvider must be registered with its HttpClient and configuration
            // manager.
            return serviceProvider.GetRequiredService<EcCommonApiClaimsProvider>();
        }

        /// <summary>
        /// Factory for TSS <see cref="IAuthorizationClaimsProvider"/>.
        /// </summary>
        public static IAuthorizationClaimsProvider CreateTssClaimsProvider(IServiceProvider serviceProvider)
        {
            // A new TssClaimsProvider is built on every call; only the reader comes from the
            // container and must be registered.
            return new TssClaimsProvider(
                serviceProvider.GetRequiredService<ITssAuthorizationReader>());
        }
    }
}
