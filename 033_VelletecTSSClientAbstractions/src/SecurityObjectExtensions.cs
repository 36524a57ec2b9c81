/*
 * Convenience overloads on ISecurityObject. One lists authorities without a section/key/value
 * filter; the other two read and write int values by converting to and from strings around the
 * string-based calls. Each first checks that the target object is not null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velletec.TSS.Client.Abstractions
{
    public static class SecurityObjectExtensions
    {
        public static Task<IEnumerable<IObjectInfo>> GetAuthoritiesAsync(this ISecurityObject securityObject, string id, SecurityObjectType type, EnumAttribute attributes)
        {
            if (securityObject == null)
            {
                throw new System.ArgumentNullException(nameof(securityObject));
            }

            // Passing empty strings for section, key and value means no single-triple filter is
            // given.
            return securityObject.GetAuthoritiesAsync(id, string.Empty, string.Empty, string.Empty, type, attributes);
        }

        /// <summary>
        /// Being async, a null securityObject here surfaces as a faulted task, not a synchronous
        /// throw as in the other two methods.
        /// </summary>
        public static async Task<int> ReadAsync(this ISecurityObject securityObject, string section, string key, int defaultValue, ReadAttribute attributes)
        {
            if (securityObject == null)
            {
                throw new System.ArgumentNullException(nameof(securityObject));
            }

            // The default travels as its decimal string, and the result is parsed back with
            // int.Parse; a stored value such as "abc" throws FormatException.
            return int.Parse(await securityObject.ReadAsync(section, key, defaultValue.ToString(), attributes));
        }

        public static Task<bool> WriteAsync(this ISecurityObject securityObject, string section, string key, int value, WriteAttribute attributes)
        {
            if (securityObject == null)
            {
                throw new System.ArgumentNullException(nameof(securityObject));
            }

            return securityObject.WriteAsync(section, key, value.ToString(), attributes);
        }
    }
}
