/*
 * Converts a resource agent client's claim DTOs into claims for a ClaimsIdentity within one
 * required realm that is fixed at construction. GetAsync reads an optional "role" from the
 * authorization context. GetClaimsFromTssAsync picks a user key from the identity through
 * TryResolveIdentity and calls either the role-scoped or the unscoped client query. ToClaim maps
 * each DTO with a fixed string value type and a fixed issuer.
 */
using Cosmos.Api.Client.ResourceAgent;
using Velletec.Security.Claims;
using System.Security.Claims;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// An <see cref="IAuthorizationClaimsProvider"/> that get claims from <see cref="IResourceAgentClient"/>.
    /// </summary>
    public class ResourceAgentClaimsProvider : IAuthorizationClaimsProvider
    {
        private readonly Realm _realm;
        private readonly IResourceAgentClient _resourceAgentClient;

        /// <summary>
        /// Initializes a new instance of <see cref="ResourceAgentClaimsProvider"/>.
        /// </summary>
        public ResourceAgentClaimsProvider(IResourceAgentClient resourceAgentClient,
            Microsoft.Extensions.Options.IOptions<ResourceAgentClaimsProviderOptions> options)
        {
            if (options.Value is null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // A missing realm fails at construction rather than at query time.
            // PostConfigureResourceAgentClaimsProviderOptions may already have copied the shared
            // realm in before this check runs.
            if (options.Value.Realm is null)
            {
                throw new ArgumentNullException(nameof(Realm),
                    $"The realm cannot be null. Set the '{nameof(ResourceAgentClaimsProviderOptions)}.{nameof(ResourceAgentClaimsProviderOptions.Realm)}'.");
            }

            _resourceAgentClient = resourceAgentClient
                ?? throw new ArgumentNullException(nameof(resourceAgentClient));

            _realm = options.Value.Realm;
        }

        /// <inheritdoc />
        public async Task<IEnumerable<Claim>> GetAsync(ClaimsIdentity identity, AuthorizationContext context)
        {
            if (identity is null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            // A null context is treated as empty, so the unscoped query is used.
            context ??= new AuthorizationContext();

            context.TryGetValue("role", out var roleValue);
            return await GetClaimsFromTssAsync(identity, roleValue);
        }

        private async Task<IEnumerable<Claim>> GetClaimsFromTssAsync(ClaimsIdentity claimsIdentity,
            string? role = null)
        {
            // An identity that has neither user claim yields no claims and makes no client call.
            if (!TryResolveIdentity(claimsIdentity, out var identity))
            {
                return [];
            }

            IEnumerable<ResourceAgentClaimDto> claimDtos;
            // A null or empty role selects the query across all roles. Any other value, including
            // whitespace, is sent as the role.
            if (string.IsNullOrEmpty(role))
            {
                claimDtos = await _resourceAgentClient.GetClaimsAsync(_realm, identity);
            }
            else
            {
                claimDtos = await _resourceAgentClient.GetClaimsByRoleAsync(
                    _realm, identity, role);
            }

            return claimDtos.Select(ToClaim);
        }

        private static bool TryResolveIdentity(
            ClaimsIdentity claimsIdentity,
            [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? identity)
        {
            // The user-id claim takes precedence over the person-id claim. An identity holding
            // both uses the user-id value, and an empty user-id value falls through to the person
            // id.
            var tssUserClaim = claimsIdentity.FindFirstValue(
                "http://schemas.zaltaria.net/2013/03/identity/claims/tssuserid");

            if (!string.IsNullOrEmpty(tssUserClaim))
            {
                identity = tssUserClaim;
                return true;
            }

            var personIdClaim = claimsIdentity.FindFirstValue(
                "http://schemas.zaltaria.net/2013/03/identity/claims/personid");

            if (!string.IsNullOrEmpty(personIdClaim))
            {
                identity = personIdClaim;
                return true;
            }

            identity = null;
            return false;
        }

        /// <summary>
        /// Every mapped claim carries the same issuer, which TssPersonIdClaimsFilter checks when it
        /// removes person-id claims from other issuers. A null type or value becomes an empty
        /// string because Claim rejects null.
        /// </summary>
        private static Claim ToClaim(ResourceAgentClaimDto resourceAgentClaim)
        {
            return new Claim(
                resourceAgentClaim.ClaimType ?? string.Empty,
                resourceAgentClaim.Value ?? string.Empty,
                "http://www.w3.org/2001/XMLSchema#string",
                "ProcapitaTss",
                "ProcapitaTss");
        }
    }
}
