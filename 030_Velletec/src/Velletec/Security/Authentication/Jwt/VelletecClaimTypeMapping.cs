using System.Collections.Generic;
using System.Security.Claims;
using Velletec.Security.Claims;

namespace Velletec.Security.Authentication.Jwt;

/// <summary>
/// Maps claim types to the short claim names used in JWTs.
/// </summary>
public static class VelletecClaimTypeMapping
{
    /// <summary>
    /// Claim type to JWT claim name.
    /// </summary>
    public static IReadOnlyDictionary<string, string> OutboundClaimTypeMap { get; } = new Dictionary<string, string>
    {
        [ClaimTypes.Actor] = VelletecJwtClaimNames.SecurityActor,
        [ClaimTypes.AuthenticationMethod] = VelletecJwtClaimNames.IdpMethod,
        [ClaimTypes.Name] = VelletecJwtClaimNames.UserName,
        [ClaimTypes.Upn] = VelletecJwtClaimNames.UserPrincipalName,
        [VelletecClaimTypes.DomainId] = VelletecJwtClaimNames.DomainId,
        [VelletecClaimTypes.FederationProfile] = VelletecJwtClaimNames.FederationProfile,
        [VelletecClaimTypes.IdentityKey] = VelletecJwtClaimNames.IdentityKey,
        [VelletecClaimTypes.IpSessionId] = VelletecJwtClaimNames.IpSessionId,
        [VelletecClaimTypes.LevelOfAssurance] = VelletecJwtClaimNames.LevelOfAssurance,
        [VelletecClaimTypes.PersonId] = VelletecJwtClaimNames.PersonId,
        [VelletecClaimTypes.RemoteIpAddress] = VelletecJwtClaimNames.RemoteIpAddress,
        [VelletecClaimTypes.RuntimeContext] = VelletecJwtClaimNames.RuntimeContext,
        [VelletecClaimTypes.SecurityDomainId] = VelletecJwtClaimNames.SecurityDomainId,
        [VelletecClaimTypes.TssUserId] = VelletecJwtClaimNames.TssUserId,
        [MicrosoftClaimTypes.TenantId] = MicrosoftJwtClaimNames.TenantId,
    };
}
