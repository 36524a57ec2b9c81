/*
 * Contract for a disposable session with a security server. It exposes the connection target
 * (domain, host, port), the user id, the active role object and a parsed SecurityId. Its
 * operations connect, activate roles, create, open and delete objects, and handle logs and
 * passwords. Others cover identity lookups, tokens, identities and artifacts, role and access
 * queries, cache handling and server maintenance. Objects from CreateObjectAsync and
 * OpenObjectAsync are ISecurityObject handles, which are themselves disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velletec.TSS.Client.Abstractions
{
    public interface ISecurityService : IDisposable
    {
        string TssDomain { get; }

        string HostName { get; }

        int Port { get; }

        string UserId { get; }

        ISecurityObject Role { get; }

        SecurityId SecurityId { get; }

        /// <summary>
        /// Untyped string properties read and written by key.
        /// </summary>
        string GetProperty(string key);

        void SetProperty(string key, string value);

        Task<Status> GetStatusAsync();

        Task ConnectAsync(string userId, string password);

        Task ActivateRoleAsync(string role);

        Task<ISecurityObject> CreateObjectAsync(string id, SecurityObjectType type);

        /// <summary>
        /// OpenAttribute flags combine, e.g. Read | Write | Exclusive.
        /// </summary>
        Task<ISecurityObject> OpenObjectAsync(string id, SecurityObjectType type, OpenAttribute attribute);

        Task<bool> DeleteObjectAsync(string id, SecurityObjectType type, DeleteAttribute attribute);

        /// <summary>
        /// Four role-data queries: two take role ids and two take function ids, all filtered by
        /// onlyVisibleFunctions and all returning one string.
        /// </summary>
        Task<string> GetEdlevoDataRolesWithGroupsAsync(IEnumerable<string> roleIds, bool onlyVisibleFunctions);

        Task<string> GetEdlevoDataRolesWithGroupsFromUrlsAsync(IEnumerable<string> functionIds, bool onlyVisibleFunctions);

        Task<string> GetEdlevoDataRolesAsync(IEnumerable<string> roleIds, bool onlyVisibleFunctions);

        Task<string> GetEdlevoDataRolesFromUrlsAsync(IEnumerable<string> functionIds, bool onlyVisibleFunctions);

        Task<bool> IsObjectAsync(string id, SecurityObjectType type);

        /// <summary>
        /// Log entries are selected and deleted by a time given as a string, not a DateTime.
        /// </summary>
        Task<IEnumerable<ILogItem>> GetLogItemsAsync(string logTime);

        Task WriteLogAsync(string text, int type);

        Task DeleteLogAsync(string logTime);

        Task<bool> VerifyPasswordAsync(string password);

        Task<bool> SetPasswordAsync(string oldPassword, string newPassword);

        Task<string> LookupUserIdAsync(string idType, string id);

        /// <summary>
        /// The returned IdAndType reports Empty when either part is missing.
        /// </summary>
        Task<IdAndType> LookupPersonIdAsync(string userId);

        Task<string> CreateTokenAsync(string clientId, string scope, TimeSpan lifetime, IDictionary<string, string> properties);

        Task<string> CreateIdentityAsync(string userId, IDictionary<string, string> properties);

        Task RemoveIdentityAsync(string identityKey);

        Task<string> CreateArtifactAsync(string identityKey);

        /// <summary>
        /// The user-data queries take separate group, role and url filter sequences; the ForRole
        /// variant also names one role.
        /// </summary>
        Task<IEnumerable<string>> GetLifecareDataAsync(string userId, IEnumerable<string> groupsFilter, IEnumerable<string> rolesFilter,
            IEnumerable<string> urlsFilter);

        Task<IEnumerable<string>> GetLifecareDataForRoleAsync(string userId, string role, IEnumerable<string> groupsFilter, IEnumerable<string> rolesFilter,
            IEnumerable<string> urlsFilter);

        Task<bool> GetLifecareAnyUrlAsync(string userId, string urlFilter);

        /// <summary>
        /// ResetCaches and ExportCaches return tasks even though their names lack the Async suffix.
        /// </summary>
        Task<bool> ResetCaches();

        Task<string> ExportCaches();

        Task CompressServerAsync();

        Task LockServerAsync();

        Task UnlockServerAsync();
    }
}
