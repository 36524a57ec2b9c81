using Cosmos.Domain.Reflection;
using Velletec.MetaService.Client.Abstractions;
using System.Text.Json.Serialization;
using System.Web;

namespace Cosmos.Api.Client.ResourceAgent;

/// <summary>
/// Client for the resource agent.
/// </summary>
public interface IResourceAgentClient
{
    /// <summary>
    /// Gets claims for a specific user.
    /// </summary>
    /// <param name="realm">The realm.</param>
    /// <param name="identity">The user identity.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A <see cref="Task"/> that will complete when the operation has completed.</returns>
    Task<IEnumerable<ResourceAgentClaimDto>> GetClaimsAsync(Realm realm, string identity, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets claims for a specific user.
    /// </summary>
    /// <param name="realm">The realm.</param>
    /// <param name="identity">The user identity.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A <see cref="Task"/> that will complete when the operation has completed.</returns>
    Task<IEnumerable<ResourceAgentClaimDto>> GetUserProfileClaimsAsync(Realm realm, string identity, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get the claims matching role and identity.
    /// </summary>
    /// <param name="realm">The realm.</param>
    /// <param name="identity">The user identity.</param>
    /// <param name="role">The role.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A <see cref="Task"/> that will complete when the operation has completed.</returns>
    Task<IEnumerable<ResourceAgentClaimDto>> GetClaimsByRoleAsync(Realm realm, string identity, string role, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get the claims matching role and identity.
    /// </summary>
    /// <param name="realm">The realm.</param>
    /// <param name="role">The role.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A <see cref="Task"/> that will complete when the operation has completed.</returns>
    Task<IEnumerable<ResourceAgentClaimDto>> GetClaimsByRoleAsync(Realm realm, string role, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get functional claims matching realm, role and url.
    /// </summary>
    /// <param name="realm"></param>
    /// <param name="role"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<IEnumerable<ResourceAgentClaimDto>> GetUrlClaimsByRoleAsync(Realm realm, string role, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get functional claims matching roles and urls.
    /// </summary>
    /// <param name="realm"></param>
    /// <param name="roles"></param>
    /// <param name="urls"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<IEnumerable<ResourceAgentClaimDto>> GetFunctionalClaimsAsync(Realm realm, IEnumerable<string> roles, IEnumerable<string> urls, CancellationToken cancellationToken = default);


    /// <summary>
    /// Get the role ids matching the functionality url.
    /// </summary>
    /// <param name="realm"></param>
    /// <param name="url"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<IEnumerable<string>> GetRoleIdsByUrlAsync(Realm realm, string url, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get users by role.
    /// </summary>
    /// <returns></returns>
    Task<IEnumerable<ResourceAgentUserDto>> GetUsersByRolesAsync(Realm realm, IEnumerable<string> roles, bool includeUsersWithAllRoles, OffsetPaginationInfo pagination, ModifiedInfo modified, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets users matching the given user ids.
    /// </summary>
    /// <returns></returns>
    Task<IEnumerable<ResourceAgentUserDto>> GetUsersAsync(Realm realm, IEnumerable<string> userIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Read user by id.
    /// </summary>
    /// <param name="realm"></param>
    /// <param name="identity"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<ResourceAgentUserDto> GetUserByIdAsync(Realm realm, string identity, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a file.
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="dataStream"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task CreateFileAsync(string filePath, Stream dataStream, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a file.
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task DeleteFileAsync(string filePath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Recursively list files.
    /// </summary>
    /// <param name="fileNamePatterns">Can contain '*' for any character and '?' for a single character.</param>
    /// <param name="subDirectories">List of sub directories which are listed recursively</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<IEnumerable<ResourceAgentFileInfoDto>> ListFilesAsync(IEnumerable<string> fileNamePatterns, IEnumerable<string> subDirectories, CancellationToken cancellationToken = default);

    /// <summary>
    /// Read the content of a file.
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<Stream> ReadFileAsync(string filePath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get tss configuration by key.
    /// </summary>
    /// <param name="realm"></param>
    /// <param name="id"></param>
    /// <param name="section"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<IEnumerable<TssConfigurationDto>> GetTssConfigurationAsync(Realm realm, string id, string section, CancellationToken cancellationToken = default);
}
