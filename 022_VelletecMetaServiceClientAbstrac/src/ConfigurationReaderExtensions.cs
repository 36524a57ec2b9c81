namespace Velletec.MetaService.Client.Abstractions
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides typed, short and synchronous forms of the reader members.
    /// The <c>Get</c> forms throw <see cref="ArgumentException"/> for a missing key; the <c>Try</c> forms report
    /// a missing key or a value that does not parse as <c>false</c>.
    /// </summary>
    public static class ConfigurationReaderExtensions
    {
        /// <summary>
        /// The key a <c>mak://name</c> reference points at is <c>Public.Address.name</c>.
        /// </summary>
        public const string MetaAddressKeyPrefix = "Public.Address.";

        /// <summary>
        /// The key a <c>mpk://name</c> reference points at is <c>Public.Path.name</c>.
        /// </summary>
        public const string MetaPathKeyPrefix = "Public.Path.";

        // A value may itself be a reference; this bounds the chain so a loop cannot hang a read.
        private const int MaxReferenceHops = 8;

        /// <summary>
        /// Reads a typed value.
        /// </summary>
        public static T Get<T>(this IConfigurationReader reader, string rootKey = null)
        {
            return Wait(NotNull(reader).GetAsync<T>(rootKey));
        }

        /// <summary>
        /// Gets the string value of a key.
        /// </summary>
        public static async Task<string> GetStringAsync(this ISimpleConfigurationReader reader, string key)
        {
            var item = await NotNull(reader).GetItemAsync(key).ConfigureAwait(false);
            return item.GetString();
        }

        /// <summary>
        /// Gets the string value of a key.
        /// </summary>
        public static string GetString(this ISimpleConfigurationReader reader, string key) => Wait(reader.GetStringAsync(key));

        /// <summary>
        /// Tries to get the string value of a key.
        /// </summary>
        public static Task<(bool contains, string value)> TryGetStringAsync(this ISimpleConfigurationReader reader, string key)
        {
            return TryGetAsync(reader, key, x => x.GetString());
        }

        /// <summary>
        /// Tries to get the string value of a key.
        /// </summary>
        public static bool TryGetString(this ISimpleConfigurationReader reader, string key, out string value)
        {
            bool contains;
            (contains, value) = Wait(reader.TryGetStringAsync(key));
            return contains;
        }

        /// <summary>
        /// Tries to get the <see cref="bool"/> value of a key.
        /// </summary>
        public static Task<(bool contains, bool value)> TryGetBoolAsync(this ISimpleConfigurationReader reader, string key)
        {
            return TryGetAsync(reader, key, x => x.GetBool());
        }

        /// <summary>
        /// Tries to get the <see cref="bool"/> value of a key.
        /// </summary>
        public static bool TryGetBool(this ISimpleConfigurationReader reader, string key, out bool value)
        {
            bool contains;
            (contains, value) = Wait(reader.TryGetBoolAsync(key));
            return contains;
        }

        /// <summary>
        /// Gets the <see cref="int"/> value of a key.
        /// </summary>
        public static async Task<int> GetIntAsync(this ISimpleConfigurationReader reader, string key)
        {
            var item = await NotNull(reader).GetItemAsync(key).ConfigureAwait(false);
            return item.GetInt();
        }

        /// <summary>
        /// Tries to get the <see cref="int"/> value of a key.
        /// </summary>
        public static bool TryGetInt(this ISimpleConfigurationReader reader, string key, out int value)
        {
            bool contains;
            (contains, value) = Wait(TryGetAsync(reader, key, x => x.GetInt()));
            return contains;
        }

        /// <summary>
        /// Gets a URI from a key, from a <c>mak://</c>/<c>mpk://</c> reference, or from an absolute URI given as is.
        /// A value that is itself a reference is followed.
        /// </summary>
        public static async Task<Uri> GetUriAsync(this ISimpleConfigurationReader reader, string keyOrReference)
        {
            var (contains, uri) = await reader.TryGetUriAsync(keyOrReference).ConfigureAwait(false);
            if (!contains)
            {
                throw new ArgumentException($"The key '{keyOrReference}' not found or its value is not a URI.", nameof(keyOrReference));
            }

            return uri;
        }

        /// <summary>
        /// Gets a URI from a key or a <c>mak://</c>/<c>mpk://</c> reference.
        /// </summary>
        public static Uri GetUri(this ISimpleConfigurationReader reader, string key) => Wait(reader.GetUriAsync(key));

        /// <summary>
        /// Tries to get a URI from a key or a <c>mak://</c>/<c>mpk://</c> reference.
        /// </summary>
        public static Task<(bool contains, Uri value)> TryGetUriAsync(this ISimpleConfigurationReader reader, string keyOrReference)
        {
            return TryResolveUriAsync(NotNull(reader), keyOrReference, 0);
        }

        /// <summary>
        /// Tries to get a URI from a key or a <c>mak://</c>/<c>mpk://</c> reference.
        /// </summary>
        public static bool TryGetUri(this ISimpleConfigurationReader reader, string key, out Uri value)
        {
            bool contains;
            (contains, value) = Wait(reader.TryGetUriAsync(key));
            return contains;
        }

        /// <summary>
        /// Tries to get the children of a key (one level, without the key's own item).
        /// </summary>
        public static Task<(bool contains, IEnumerable<IConfigurationItem> items)> TryGetItemsAsync(this ISimpleConfigurationReader reader, string key)
        {
            return NotNull(reader).TryGetItemsAsync(key, 1, false);
        }

        /// <summary>
        /// Tries to get the children of a key (one level, without the key's own item).
        /// </summary>
        /// <returns><c>true</c> if the key exists; otherwise <c>false</c> and <paramref name="items"/> is <c>null</c>.</returns>
        public static bool TryGetItems(this ISimpleConfigurationReader reader, string key, out IEnumerable<IConfigurationItem> items)
        {
            return reader.TryGetItems(key, 1, false, out items);
        }

        /// <summary>
        /// Tries to get the descendants of a key down to <paramref name="depth"/> levels (without the key's own item).
        /// </summary>
        public static bool TryGetItems(this ISimpleConfigurationReader reader, string key, int depth, out IEnumerable<IConfigurationItem> items)
        {
            return reader.TryGetItems(key, depth, false, out items);
        }

        /// <summary>
        /// Tries to get the descendants of a key down to <paramref name="depth"/> levels.
        /// </summary>
        public static bool TryGetItems(this ISimpleConfigurationReader reader, string key, int depth, bool includeSelf, out IEnumerable<IConfigurationItem> items)
        {
            var (contains, found) = Wait(NotNull(reader).TryGetItemsAsync(key, depth, includeSelf));
            items = contains ? found : null;
            return contains;
        }

        private static async Task<(bool contains, T value)> TryGetAsync<T>(ISimpleConfigurationReader reader, string key, Func<IConfigurationItem, T> convert)
        {
            var (contains, item) = await NotNull(reader).TryGetItemAsync(key).ConfigureAwait(false);
            if (!contains || item == null)
            {
                return (false, default);
            }

            try
            {
                return (true, convert(item));
            }
            catch (FormatException)
            {
                return (false, default);
            }
        }

        private static async Task<(bool contains, Uri value)> TryResolveUriAsync(ISimpleConfigurationReader reader, string keyOrReference, int hops)
        {
            if (string.IsNullOrEmpty(keyOrReference))
            {
                return (false, null);
            }

            string key;
            if (TryGetReferencedKey(keyOrReference, out var referencedKey))
            {
                key = referencedKey;
            }
            else if (hops > 0 || (keyOrReference.Contains("://", StringComparison.Ordinal) && Uri.IsWellFormedUriString(keyOrReference, UriKind.Absolute)))
            {
                // A value read from a key, or an absolute URI given instead of a key, is the answer itself.
                var kind = keyOrReference.Contains("://", StringComparison.Ordinal) ? UriKind.Absolute : UriKind.Relative;
                return Uri.TryCreate(keyOrReference, kind, out var given) ? (true, given) : (false, null);
            }
            else
            {
                key = keyOrReference;
            }

            var (contains, item) = await reader.TryGetItemAsync(key).ConfigureAwait(false);
            if (!contains || string.IsNullOrEmpty(item?.Value) || hops >= MaxReferenceHops)
            {
                return (false, null);
            }

            return await TryResolveUriAsync(reader, item.Value, hops + 1).ConfigureAwait(false);
        }

        private static bool TryGetReferencedKey(string reference, out string key)
        {
            var metaKey = new MetaKey(reference);
            var prefix = metaKey.IsMetaAddressKey ? MetaAddressKeyPrefix : metaKey.IsMetaPathKey ? MetaPathKeyPrefix : null;
            if (prefix == null)
            {
                key = null;
                return false;
            }

            // "mak://name" and "mak://name/" both name the key part "name".
            var name = reference.Substring(reference.IndexOf("://", StringComparison.Ordinal) + 3).Trim('/');
            key = prefix + name;
            return name.Length > 0;
        }

        private static T NotNull<T>(T reader)
            where T : class => reader ?? throw new ArgumentNullException(nameof(reader));

        private static T Wait<T>(Task<T> task) => task.ConfigureAwait(false).GetAwaiter().GetResult();
    }
}
