/*
 * Convenience overloads over IResourceAgentClient that fill in default arguments and forward to
 * the interface's full GetUsersByRolesAsync and ListFilesAsync. The user overloads supply
 * OffsetPaginationInfo.Empty and ModifiedInfo.Empty for whichever filters the caller leaves out.
 * The file overloads wrap a single pattern or subdirectory in a one-element array. Each overload
 * first rejects a null client, then returns the client's task as is, without awaiting it. No state
 * is kept here, and every argument except the client reaches the implementation unchecked.
 */
using Cosmos.Domain.Reflection;

namespace Cosmos.Api.Client.ResourceAgent
{
    /// <summary>
    /// Extension methods for <see cref="IResourceAgentClient"/>.
    /// </summary>
    public static class ResourceAgentClientExtensions
    {
       /// <summary>
       /// Get users matching roles.
       /// </summary>
       /// <param name="resourceAgentClient"></param>
       /// <param name="realm"></param>
       /// <param name="roles"></param>
       /// <param name="includeUsersWithAllRoles"></param>
       /// <param name="cancellationToken"></param>
       /// <returns></returns>
       public static Task<IEnumerable<ResourceAgentUserDto>> GetUsersByRolesAsync(this IResourceAgentClient resourceAgentClient, Realm realm, IEnumerable<string> roles, bool includeUsersWithAllRoles, CancellationToken cancellationToken = default)
       {
           // Because the method is not async, a null client throws ArgumentNullException
           // synchronously at the call site rather than a NullReferenceException from the
           // forwarding call.
           ArgumentNullException.ThrowIfNull(resourceAgentClient);

           // Both pagination and the modified filter fall back to their Empty values, so this
           // overload is the full call with neither restriction supplied.
           return resourceAgentClient.GetUsersByRolesAsync(realm, roles, includeUsersWithAllRoles, OffsetPaginationInfo.Empty, ModifiedInfo.Empty, cancellationToken);
       }


       /// <summary>
       /// Get users matching roles.
       /// </summary>
       /// <param name="resourceAgentClient"></param>
       /// <param name="realm"></param>
       /// <param name="roles"></param>
       /// <param name="includeUsersWithAllRoles"></param>
       /// <param name="pagination"></param>
       /// <param name="cancellationToken"></param>
       /// <returns></returns>
       public static Task<IEnumerable<ResourceAgentUserDto>> GetUsersByRolesAsync(this IResourceAgentClient resourceAgentClient, Realm realm, IEnumerable<string> roles, bool includeUsersWithAllRoles, OffsetPaginationInfo pagination, CancellationToken cancellationToken = default)
       {
           ArgumentNullException.ThrowIfNull(resourceAgentClient);

           // Only the modified filter is defaulted here; the caller's pagination is forwarded
           // unchanged.
           return resourceAgentClient.GetUsersByRolesAsync(realm, roles, includeUsersWithAllRoles, pagination, ModifiedInfo.Empty, cancellationToken);
       }


        /// <summary>
        /// Recursively list files.
        /// </summary>
        /// <param name="resourceAgentClient"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task<IEnumerable<ResourceAgentFileInfoDto>> ListFilesAsync(
            this IResourceAgentClient resourceAgentClient,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(resourceAgentClient);

            // With no other arguments the pattern list is the single wildcard "*" and the
            // subdirectory list is empty. For example, a call with only a token becomes
            // ListFilesAsync(["*"], [], token).
            return resourceAgentClient.ListFilesAsync(
                new string[] { "*" },
                Enumerable.Empty<string>(),
                cancellationToken);
        }

        /// <summary>
        /// Recursively list files.
        /// </summary>
        /// <param name="resourceAgentClient"></param>
        /// <param name="fileNamePattern"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task<IEnumerable<ResourceAgentFileInfoDto>> ListFilesAsync(
            this IResourceAgentClient resourceAgentClient,
            string fileNamePattern,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(resourceAgentClient);

            // The one pattern becomes a one-element array. A null pattern is not rejected here and
            // arrives as a null entry in that array.
            return resourceAgentClient.ListFilesAsync(
                new string[] { fileNamePattern },
                Enumerable.Empty<string>(),
                cancellationToken);
        }

        /// <summary>
        /// Recursively list files.
        /// </summary>
        /// <param name="resourceAgentClient"></param>
        /// <param name="fileNamePattern"></param>
        /// <param name="subDirectories"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task<IEnumerable<ResourceAgentFileInfoDto>> ListFilesAsync(
            this IResourceAgentClient resourceAgentClient,
            string fileNamePattern,
            IEnumerable<string> subDirectories,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(resourceAgentClient);

            // The caller's subdirectory collection is forwarded as given, so only the pattern
            // needs wrapping.
            return resourceAgentClient.ListFilesAsync(
                new string[] { fileNamePattern },
                subDirectories,
                cancellationToken);
        }

        /// <summary>
        /// Recursively list files.
        /// </summary>
        /// <param name="resourceAgentClient"></param>
        /// <param name="fileNamePattern"></param>
        /// <param name="subDirectory"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task<IEnumerable<ResourceAgentFileInfoDto>> ListFilesAsync(
            this IResourceAgentClient resourceAgentClient,
            string fileNamePattern,
            string subDirectory,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(resourceAgentClient);

            // Both the pattern and the single subdirectory are wrapped. For example, ("*.xml",
            // "config") becomes (["*.xml"], ["config"]). A null subdirectory likewise arrives as a
            // null entry.
            return resourceAgentClient.ListFilesAsync(
                new [] { fileNamePattern },
                new [] { subDirectory },
                cancellationToken);
        }
}
}
