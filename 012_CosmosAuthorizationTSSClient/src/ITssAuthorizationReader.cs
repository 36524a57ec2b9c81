/*
 * Contract for reading claims asynchronously in several ways: for a claims identity within an
 * authorization context, for an identity string, for profile data, by role with or without an
 * identity, URL claims for a role, and role claims for a URL. It also offers a yes/no URL access
 * check.
 */
using System.Security.Claims;

namespace Cosmos.Authorization.TSS.Client;

public interface ITssAuthorizationReader
{
    Task<IEnumerable<Claim>> GetClaimsAsync(
        ClaimsIdentity identity,
        AuthorizationContext context);

    Task<IEnumerable<Claim>> GetClaimsAsync(
        string identity,
        CancellationToken cancellationToken = default);

    Task<IEnumerable<Claim>> GetUserProfileClaimsAsync(
        string identity,
        CancellationToken cancellationToken = default);

    Task<IEnumerable<Claim>> GetClaimsByRoleAsync(
        string identity,
        string role,
        CancellationToken cancellationToken = default);

    Task<IEnumerable<Claim>> GetClaimsByRoleAsync(
        string role,
        CancellationToken cancellationToken = default);

    Task<IEnumerable<Claim>> GetUrlClaimsByRoleAsync(
        string role,
        CancellationToken cancellationToken = default);

    Task<IEnumerable<Claim>> GetRoleClaimsByUrlAsync(
        string url,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the other members, this returns a bool and takes no cancellation token.
    /// </summary>
    Task<bool> HasAccessToUrl(
        string userId,
        string urlFilter);
}
