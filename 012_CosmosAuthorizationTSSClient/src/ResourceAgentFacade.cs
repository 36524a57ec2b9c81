/*
 * Answers authorization queries through the resource agent client, making every call in the common
 * realm, and turns each returned DTO into a Claim through ToClaim. The identity-based
 * GetClaimsAsync first resolves a user id from the caller's claims and requires the professional
 * actor claim. It then uses the optional role in the context to choose between a plain lookup and
 * a role-filtered one. URL access checks go to the separate HTTP client instead. The facade holds
 * no state beyond the two clients, so the factory can create a new one on each call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Cosmos.Api.Client.ResourceAgent;
using static Cosmos.Authorization.TSS.Client.TssServiceFacade.TssServiceFacade;
using Velletec.Security.Claims;

namespace Cosmos.Authorization.TSS.Client;

internal class ResourceAgentFacade : ITssAuthorizationReader
{
    private readonly IResourceAgentClient _resourceAgentClient;
    private readonly IResourceAgentHttpClient _resourceAgentHttpClient;

    public ResourceAgentFacade(IResourceAgentClient resourceAgentClient,
        IResourceAgentHttpClient resourceAgentHttpClient)
    {
        ArgumentNullException.ThrowIfNull(resourceAgentClient);
        ArgumentNullException.ThrowIfNull(resourceAgentHttpClient);

        _resourceAgentClient = resourceAgentClient;
        _resourceAgentHttpClient = resourceAgentHttpClient;
    }

    public async Task<IEnumerable<Claim>> GetClaimsAsync(ClaimsIdentity claimsIdentity,
        AuthorizationContext context)
    {
        // With neither a tssuserid nor a personid claim there is nobody to look up, so an empty
        // result is returned rather than an error.
        if (!TryResolveIdentity(claimsIdentity, out var identity))
        {
            return [];
        }

        // This URI is the value of ClaimTypes.Actor. Identities without the Actor_Professional
        // actor claim get no claims.
        if (!claimsIdentity.HasClaim("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/actor", "Actor_Professional"))
        {
            return [];
        }

        // A null context is treated as empty, so role stays null and the lookup below falls back
        // to all claims for the identity.
        context ??= [];
        context.TryGetValue("role", out var role);

        return await GetClaimsFromTssAsync(identity, role);
    }

    public async Task<IEnumerable<Claim>> GetClaimsAsync(string identity, CancellationToken cancellationToken = default)
    {
        return await GetClaimsFromTssAsync(identity);
    }

    public async Task<IEnumerable<Claim>> GetUserProfileClaimsAsync(string identity, CancellationToken cancellationToken = default)
    {
        var resourceAgentClaims = await _resourceAgentClient.GetUserProfileClaimsAsync(Realm.Common, identity, cancellationToken);
        // Select is lazy, so ToClaim runs when the caller enumerates the result, and runs again on
        // each later enumeration.
        return resourceAgentClaims.Select(ToClaim);
    }

    public async Task<IEnumerable<Claim>> GetClaimsByRoleAsync(string identity, string role, CancellationToken cancellationToken = default)
    {
        var resourceAgentClaims =
            await _resourceAgentClient.GetClaimsByRoleAsync(Realm.Common, identity, role, cancellationToken);
        return resourceAgentClaims.Select(ToClaim);
    }

    public async Task<IEnumerable<Claim>> GetClaimsByRoleAsync(string role, CancellationToken cancellationToken = default)
    {
        var resourceAgentClaims = await _resourceAgentClient.GetClaimsByRoleAsync(Realm.Common, role, cancellationToken);
        return resourceAgentClaims.Select(ToClaim);
    }

    public async Task<IEnumerable<Claim>> GetUrlClaimsByRoleAsync(string role,
        CancellationToken cancellationToken = default)
    {
        var resourceAgentClaims = await _resourceAgentClient.GetUrlClaimsByRoleAsync(Realm.Common, role, cancellationToken);
        return resourceAgentClaims.Select(ToClaim);
    }

    public async Task<IEnumerable<Claim>> GetRoleClaimsByUrlAsync(string url, CancellationToken cancellationToken = default)
    {
        var roleIds = await _resourceAgentClient.GetRoleIdsByUrlAsync(Realm.Common, url, cancellationToken);
        // Each role id is passed as both TssRoleData arguments and serialized to JSON as the value
        // of a tssrole claim, so three role ids give three claims.
        return roleIds
            .Select(roleId => new TssRoleData(roleId, roleId))
            .Select(roleData =>
            {
                var roleJson = TssRoleData.Serialize(roleData);
                return new Claim("http://schemas.zaltaria.net/2013/03/identity/claims/tssrole", roleJson);
            });
    }

    public async Task<bool> HasAccessToUrl(string userId, string urlFilter)
    {
        return await _resourceAgentHttpClient.HasAnyUrlAsync(userId, urlFilter);
    }

    /// <summary>
    /// The tssuserid claim wins over personid, and an empty value counts as absent. An identity
    /// with an empty tssuserid and a personid of 42 therefore resolves to 42.
    /// </summary>
    private static bool TryResolveIdentity(ClaimsIdentity claimsIdentity, [NotNullWhen(true)] out string identity)
    {
        const string TssUserIdClaimType =
            "http://schemas.zaltaria.net/2013/03/identity/claims/tssuserid";
        var tssUserId = claimsIdentity.FindFirstValue(TssUserIdClaimType);
        if (!string.IsNullOrEmpty(tssUserId))
        {
            identity = tssUserId;
            return true;
        }

        const string PersonIdClaimType = "http://schemas.zaltaria.net/2013/03/identity/claims/personid";
        var personId = claimsIdentity.FindFirstValue(PersonIdClaimType);
        if (!string.IsNullOrEmpty(personId))
        {
            identity = personId;
            return true;
        }

        identity = null;
        return false;
    }

    private async Task<IEnumerable<Claim>> GetClaimsFromTssAsync(string identity, string role = null)
    {
        IEnumerable<ResourceAgentClaimDto> resourceAgentClaims;
        // An empty role is treated like a missing one and gives the unfiltered claim list.
        if (string.IsNullOrEmpty(role))
        {
            resourceAgentClaims = await _resourceAgentClient.GetClaimsAsync(Realm.Common, identity);
        }
        else
        {
            resourceAgentClaims =
                await _resourceAgentClient.GetClaimsByRoleAsync(Realm.Common, identity, role);
        }

        return resourceAgentClaims.Select(ToClaim);
    }

    private static Claim ToClaim(ResourceAgentClaimDto resourceAgentClaim)
    {
        // A null type or value from the DTO becomes an empty string, because the Claim constructor
        // rejects null for both. Issuer and original issuer are set to the same fixed string.
        return new Claim(
            resourceAgentClaim.ClaimType ?? string.Empty,
            resourceAgentClaim.Value ?? string.Empty,
            ClaimValueTypes.String,
            "ProcapitaTss",
            "ProcapitaTss");
    }
}
