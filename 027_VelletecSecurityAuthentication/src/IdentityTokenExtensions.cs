/*
 * Helpers for reading token properties and roles. The token itself must not be null, but a null
 * Properties or Roles collection is treated as empty. GetPropertyValue funnels through
 * TryGetPropertyValue.
 */
using System;
using System.Linq;

namespace Velletec.Security.Authentication
{
    public static class IdentityTokenExtensions
    {
        public static bool ContainsPropertyKey(this IIdentityToken identityToken, string key)
        {
            if (identityToken == null)
            {
                throw new ArgumentNullException(nameof(identityToken));
            }

            return identityToken.Properties != null && identityToken.Properties.ContainsKey(key);
        }

        public static string GetPropertyValue(this IIdentityToken identityToken, string key, string defaultValue = null)
        {
            if (identityToken == null)
            {
                throw new ArgumentNullException(nameof(identityToken));
            }

            // A key that exists with a null or empty value returns that value, not defaultValue;
            // only a missing key falls back to the default.
            return TryGetPropertyValue(identityToken, key, out var value) ? value : defaultValue;
        }

        public static bool IsInRole(this IIdentityToken identityToken, string role)
        {
            if (identityToken == null)
            {
                throw new ArgumentNullException(nameof(identityToken));
            }

            // Role matching ignores case, and a null role is never in any role list.
            return role != null && identityToken.Roles != null && identityToken.Roles.Contains(role, StringComparer.OrdinalIgnoreCase);
        }

        public static bool TryGetPropertyValue(this IIdentityToken identityToken, string key, out string value)
        {
            if (identityToken == null)
            {
                throw new ArgumentNullException(nameof(identityToken));
            }

            if (identityToken.Properties == null)
            {
                value = default;
                return false;
            }

            return identityToken.Properties.TryGetValue(key, out value);
        }
    }
}
