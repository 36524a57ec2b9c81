/*
 * Decorates another claims provider: before delegating, it resolves a configuration domain for the
 * identity and stores it in a domain accessor. The domain id comes from the identity's claims or,
 * failing that, from the principal provider's current principal. The inner provider runs even when
 * no domain id is found or the domain lookup fails.
 */
using Velletec.MetaService.Client.Abstractions;
using Velletec.Security.Principal.Abstractions;
using System.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// An <see cref="IAuthorizationClaimsProvider"/> that stores the configuration domain
    /// in to a <see cref="IConfigurationDomainAccessor"/>.
    /// </summary>
    internal class StoreDomainInAccessor : AuthorizationClaimsProviderDecorator
    {
        private readonly IConfigurationManager _configurationManager;
        private readonly IConfigurationDomainAccessor _domainAccessor;
        private readonly IPrincipalProvider _principalProvider;

        public StoreDomainInAccessor(IAuthorizationClaimsProvider claimsProvider,
            IConfigurationManager configurationManager,
            IConfigurationDomainAccessor? domainAccessor = null,
            IPrincipalProvider? principalProvider = null)
            : base(claimsProvider)
        {
            ArgumentNullException.ThrowIfNull(configurationManager, nameof(configurationManager));

            _configurationManager = configurationManager;
            // Optional services fall back to null-object instances, so later calls need no null
            // checks.
            _domainAccessor = domainAccessor ?? NullConfigurationDomainAccessor.Instance;
            _principalProvider = principalProvider ?? NullPrincipalProvider.Instance;
        }

        public override async Task<IEnumerable<Claim>> GetAsync(ClaimsIdentity identity, AuthorizationContext context)
        {
            // The principal is consulted only when the identity has no domain id. The accessor is
            // set before base.GetAsync is awaited.
            if (TryGetDomainId(identity, out var domainId)
                || (_principalProvider.TryGet(out var principal)
                    && TryGetDomainId(principal, out domainId)))
            {
                var (success, domain) = await _configurationManager.TryGetDomainAsync(domainId);
                // When the lookup fails, the accessor keeps whatever domain it already held.
                if (success)
                {
                    _domainAccessor.Domain = domain;
                }
            }

            return await base.GetAsync(identity, context);
        }

        private static bool TryGetDomainId(ClaimsIdentity identity, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? domainId)
        {
            return TryGetDomainId(identity.FindFirst, out domainId);
        }

        private static bool TryGetDomainId(ClaimsPrincipal principal, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? domainId)
        {
            return TryGetDomainId(principal.FindFirst, out domainId);
        }

        /// <summary>
        /// The schema domain-id claim is preferred, and a missing or empty one falls back to
        /// "domain_id". For example, an identity that has only domain_id "42" returns true with
        /// "42".
        /// </summary>
        private static bool TryGetDomainId(Func<string, Claim?> findFirstFunc, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? domainId)
        {
            domainId = findFirstFunc("http://schemas.zaltaria.net/2013/03/identity/claims/domainid")?.Value;
            if (string.IsNullOrEmpty(domainId))
            {
                domainId = findFirstFunc("domain_id")?.Value;
            }

            return !string.IsNullOrEmpty(domainId);
        }
    }
}
