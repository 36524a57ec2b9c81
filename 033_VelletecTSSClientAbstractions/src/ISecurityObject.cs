/*
 * Contract for a disposable handle to one security object, identified by Id and Type. It links
 * other objects as authorities or containments and lists or removes those links. It also reads and
 * writes section/key values, each call either scoped by attribute flags or directed at another
 * object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velletec.TSS.Client.Abstractions
{
    public interface ISecurityObject : IDisposable
    {
        string Id { get; }

        SecurityObjectType Type { get; }

        uint Pointer { get; }

        Task<bool> AddAuthorityAsync(ISecurityObject obj);

        /// <summary>
        /// Takes a single section/key/value filter; the extension overload in
        /// SecurityObjectExtensions passes empty strings for all three.
        /// </summary>
        Task<IEnumerable<IObjectInfo>> GetAuthoritiesAsync(string id, string section, string key, string value, SecurityObjectType type, EnumAttribute attributes);

        /// <summary>
        /// The "2" variants also take a status filter and any number of EnumFilter triples,
        /// combined by filterCondition, which defaults to And.
        /// </summary>
        Task<IEnumerable<IObjectInfo>> GetAuthorities2Async(string id, SecurityObjectType type, EnumAttribute attributes, SecurityObjectStatus status,
            IEnumerable<EnumFilter> filters, LogicOperator filterCondition = LogicOperator.And);

        Task<bool> RemoveAuthorityAsync(ISecurityObject obj);

        Task<bool> AddContainmentAsync(ISecurityObject obj);

        Task<IEnumerable<IObjectInfo>> GetContainmentsAsync(string id, SecurityObjectType type, EnumAttribute attributes);

        Task<IEnumerable<IObjectInfo>> GetContainments2Async(string id, SecurityObjectType type, EnumAttribute attributes, SecurityObjectStatus status,
            IEnumerable<EnumFilter> filters, LogicOperator filterCondition = LogicOperator.And);

        Task<bool> RemoveContainmentAsync(ISecurityObject obj);

        Task<IEnumerable<IDataItem>> GetDataItemsAsync(string section, string key, ReadAttribute attributes);

        /// <summary>
        /// Each data call has two overloads: one takes ReadAttribute or WriteAttribute flags, the
        /// other an ISecurityObject in their place.
        /// </summary>
        Task<IEnumerable<IDataItem>> GetDataItemsAsync(string section, string key, ISecurityObject obj);

        Task<string> ReadAsync(string section, string key, string defaultValue, ReadAttribute attributes);

        Task<string> ReadAsync(string section, string key, string defaultValue, ISecurityObject obj);

        Task<bool> WriteAsync(string section, string key, string value, WriteAttribute attributes);

        Task<bool> WriteAsync(string section, string key, string value, ISecurityObject obj);
    }
}
