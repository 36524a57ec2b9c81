/*
 * A token built from an identity key plus optional properties and roles, which are placed into new
 * collections at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletec.Security.Authentication
{
    public class IdentityToken : IIdentityToken
    {
        public IdentityToken(string identityKey, IEnumerable<KeyValuePair<string, string>> properties = default, IEnumerable<string> roles = default)
        {
            // Whitespace-only keys are rejected, as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(identityKey))
            {
                throw new ArgumentException("Identity key cannot be null, empty or just whitespaces.", nameof(identityKey));
            }

            IdentityKey = identityKey;
            Properties = ToDictionary(properties);
            Roles = ToList(roles);
        }

        public string IdentityKey { get; }

        public IReadOnlyDictionary<string, string> Properties { get; }

        public IReadOnlyList<string> Roles { get; }

        private static Dictionary<string, string> ToDictionary(IEnumerable<KeyValuePair<string, string>> properties = default)
        {
            // Keys compare case-insensitively, so "loa" finds the LOA entry. When keys differ only
            // in case, such as "UserId" and "userid", the later pair overwrites the earlier one.
            var dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var (key, value) in properties ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                dictionary[key] = value;
            }

            return dictionary;
        }

        private static List<string> ToList(IEnumerable<string> items = default)
        {
            // Roles keep their order and duplicates; a null sequence gives an empty list.
            return new List<string>(items ?? Enumerable.Empty<string>());
        }
    }
}
