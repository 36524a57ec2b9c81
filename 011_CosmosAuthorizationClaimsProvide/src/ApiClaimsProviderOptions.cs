/*
 * Holds the settings for the API-backed claims provider: where to get the base URI, the relative
 * path, how claims are compared and filtered, and switches for caching and adapter registration.
 * It extends JwtCreatorOptions, so one instance also carries the token-creation settings.
 */
using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client.Abstractions;
using Velletec.Security.Authentication.Jwt;
using Velletec.Security.Claims;
using System.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    public class ApiClaimsProviderOptions : JwtCreatorOptions
    {
        private Func<IServiceProvider, Task<Uri>>? _apiBaseUriRetriever;
        private IEqualityComparer<Claim>? _claimComparer;
        private ClaimsFilter? _claimsFilter;

        public ApiClaimsProviderOptions()
        {
            // The comparer and filter start with defaults. That is why their getters can use the
            // null-forgiving operator, since the setters below reject null.
            _claimComparer = ClaimEqualityComparer.TypeAndValue;
            _claimsFilter = TssPersonIdClaimsFilter.Instance;
        }

        public string ApiPath { get; set; } = "api/v1/claims";

        /// <summary>
        /// Write-only shortcut. Setting a key replaces ApiBaseUriRetriever with a lambda that
        /// resolves the configuration manager at call time and reads the URI stored under that key.
        /// Whichever of the two properties is set last wins.
        /// </summary>
        public string? ApiBaseUriMetaKey
        {
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("The meta key for the API base URI cannot be null or empty.", nameof(ApiBaseUriMetaKey));
                }

                ApiBaseUriRetriever = async (serviceProvider) =>
                {
                    var configurationManager = serviceProvider.GetRequiredService<IConfigurationManager>();
                    var reader = await configurationManager.GetSystemReaderAsync();

                    return await reader.GetUriAsync(value);
                };
            }
        }

        public Func<IServiceProvider, Task<Uri>>? ApiBaseUriRetriever
        {
            get => _apiBaseUriRetriever;
            // Null is rejected, so once a retriever is set it cannot be cleared.
            set => _apiBaseUriRetriever = value ?? throw new ArgumentNullException(nameof(ApiBaseUriRetriever));
        }

        public IEqualityComparer<Claim> ClaimComparer
        {
            get => _claimComparer!;
            set => _claimComparer = value ?? throw new ArgumentNullException(nameof(ClaimComparer));
        }

        public ClaimsFilter ClaimsFilter
        {
            get => _claimsFilter!;
            set => _claimsFilter = value ?? throw new ArgumentNullException(nameof(ClaimsFilter));
        }

        public bool UseAsVelletecClaimsProvider { get; set; } = true;

        /// <summary>
        /// Off by default. When on, the registration wraps the API provider in
        /// CachedClaimsProvider.
        /// </summary>
        public bool UseCache { get; set; }
    }
}
