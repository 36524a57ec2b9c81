using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Velletec.MetaService.Client.Abstractions;

/// <summary>
/// Represents a key of a <see cref="Meta"/>.
/// </summary>
public readonly struct MetaKey : IEquatable<MetaKey>
{
    // Private fields

    private static readonly Regex UnsafeKeyPartCharacters = new(@"[^\p{L}0-9_-]", RegexOptions.IgnoreCase);
    /// <summary>
    /// Null for default(MetaKey); Key maps it to an empty string, so Empty and "" compare equal.
    /// </summary>
    private readonly string _key;
    // Public constants

    /// <summary>
    /// The key comparison (<see cref="StringComparison.OrdinalIgnoreCase"/>).
    /// </summary>
    public const StringComparison KeyComparison = StringComparison.OrdinalIgnoreCase;
    /// <summary>
    /// The key part separator (.).
    /// </summary>
    public const char KeyPartSeparator = '.';
    /// <summary>
    /// The Meta address key scheme (mak).
    /// </summary>
    public const string MetaAddressKeyScheme = "mak";
    /// <summary>
    /// The meta path key scheme (mpk).
    /// </summary>
    public const string MetaPathKeyScheme = "mpk";
    // Public constructors

    /// <summary>
    /// Constructs a child key from the specified key parts.
    /// </summary>
    /// <param name="keyParts">The key parts.</param>
    public MetaKey(IEnumerable<string> keyParts) : this(ToKey(keyParts))
    {
    }
    /// <summary>
    /// Constructs a key based on the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    public MetaKey(string key)
    {
        // Stored as given, without sanitizing; only the key-parts constructor passes each part
        // through ToSafeKeyPart.
        _key = key;
    }
    // Public static fields

    /// <summary>
    /// Represents an empty key.
    /// </summary>
    public static readonly MetaKey Empty = default(MetaKey);
    /// <summary>
    /// The key comparer.
    /// </summary>
    public static readonly IEqualityComparer<MetaKey> Comparer = MetaKeyComparer.Instance;
    /// <summary>
    /// The key comparer for a key i.e. a <see cref="string"/>.
    /// </summary>
    public static readonly IEqualityComparer<string> KeyComparer = StringComparer.OrdinalIgnoreCase;
    // Public properties

    /// <summary>
    /// Indicates whether this instance is empty.
    /// </summary>
    public bool IsEmpty => string.IsNullOrEmpty(Key);
    /// <summary>
    /// Indicates whether this key is a Meta address key.
    /// </summary>
    public bool IsMetaAddressKey => Uri.TryCreate(Key, UriKind.Absolute, out var uri) && string.Equals(uri.Scheme, MetaAddressKeyScheme, StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Indicates whether this key is a Meta path key.
    /// </summary>
    public bool IsMetaPathKey => Uri.TryCreate(Key, UriKind.Absolute, out var uri) && string.Equals(uri.Scheme, MetaPathKeyScheme, StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Indicates that this is a root level key.
    /// </summary>
    public bool IsRootKey => Level == 1;
    /// <summary>
    /// The key as a string.
    /// </summary>
    public string Key => _key ?? string.Empty;
    /// <summary>
    /// The key parts.
    /// </summary>
    public string[] KeyParts => GetKeyParts(Key);
    /// <summary>
    /// The level of this key i.e. the amount of key parts it contains.
    /// </summary>
    public int Level => KeyParts.Length;
    /// <summary>
    /// The name of this key i.e. the last key part.
    /// </summary>
    public string Name => KeyParts.LastOrDefault() ?? string.Empty;
    /// <summary>
    /// The parent key for a child key; returns an <see cref="Empty"/> key for a root key.
     /// </summary>
    /// <remarks>
    /// Gets an empty key if this instance is empty.
    /// </remarks>
    public MetaKey ParentKey
    {
        get
        {
            var keyParts = KeyParts;

            // Rebuilds the key through ToKey, so parts are sanitized and empty parts are dropped.
            // For example, "a.b.c" gives "a.b", and "a..b" gives "a" because the trailing empty
            // part is filtered.
            return keyParts.Length > 1 ? new MetaKey(keyParts.Take(keyParts.Length - 1)) : Empty;
        }
    }
    /// <summary>
    /// The parent keys.
    /// </summary>
    public IEnumerable<MetaKey> ParentKeys
    {
        get
        {
            var keyParts = KeyParts;

            // Yields the nearest ancestor first: "a.b.c" yields "a.b", then "a". A root or empty
            // key yields nothing. KeyParts is read only when enumeration starts.
            for (int n = keyParts.Length - 1; n > 0; n--)
            {
                yield return new MetaKey(keyParts.Take(n));
            }
        }
    }
    /// <summary>
    /// The root key for child key or a root key.
    /// </summary>
    /// <remarks>
    /// Gets an empty key if this instance is empty.
    /// </remarks>
    public MetaKey RootKey => IsEmpty ? Empty : new MetaKey(KeyParts.FirstOrDefault());
    // Public methods

    /// <summary>
    /// Indicates that this key is equal to the specified key.
    /// </summary>
    /// <param name="other">The other key.</param>
    /// <returns>True if the keys are equal.</returns>
    public bool Equals(MetaKey other)
    {
        return string.Equals(Key, other.Key, KeyComparison);
    }
    /// <summary>
    /// Indicates whether this key is the ancestor of a certain key i.e. parent, grandparent et cetera.
    /// </summary>
    /// <param name="descendantKey">The key to consider.</param>
    /// <returns>True if this keys is the ancestor for the specified key.</returns>
    public bool IsAncestorOf(string descendantKey)
    {
        // The length check requires at least one character after the separator. The separator
        // check stops "a" from matching "ab.c". For example, "a" is an ancestor of "a.b": the
        // length is 3 > 2 and index 1 holds '.'.
        return !string.IsNullOrEmpty(descendantKey) && descendantKey.Length > Key.Length + 1 && descendantKey[Key.Length] == KeyPartSeparator && descendantKey.StartsWith(Key, KeyComparison);
    }
    /// <summary>
    /// Indicates whether this key is a descendant of a certain key i.e. child, grandchild et cetera.
    /// </summary>
    /// <param name="ancestorKey">The key to consider.</param>
    /// <returns>True if this key is a descendant of the specified key.</returns>
    public bool IsDescendantOf(string ancestorKey)
    {
        // Mirror of IsAncestorOf with the roles swapped; a null or empty ancestorKey always gives
        // false.
        return !string.IsNullOrEmpty(ancestorKey) && Key.Length > ancestorKey.Length + 1 && Key[ancestorKey.Length] == KeyPartSeparator && Key.StartsWith(ancestorKey, KeyComparison);
    }
    /// <summary>
    /// Indicates whether this key is equal or ancestor of a certain other key.
    /// </summary>
    /// <param name="descendantKey">The key to consider.</param>
    /// <returns>True if this key is equal or ancestor of the specified key.</returns>
    public bool IsEqualsOrAncestorOf(string descendantKey)
    {
        // The string converts to MetaKey, so the equality part ignores case like the ancestor
        // check.
        return Equals(descendantKey) || IsAncestorOf(descendantKey);
    }
    /// <summary>
    /// Indicates whether this key is equal or descendant of a certain other key.
    /// </summary>
    /// <param name="ancestorKey">The key to consider</param>
    /// <returns>True if this key is equal or descendant of the specified key.</returns>
    public bool IsEqualsOrDescendantOf(string ancestorKey)
    {
        return Equals(ancestorKey) || IsDescendantOf(ancestorKey);
    }
    /// <summary>
    /// Gets the key parts for a certain key.
    /// </summary>
    /// <returns>The key parts.</returns>
    public static string[] GetKeyParts(string key)
    {
        // Split keeps empty entries, so "a..b" has three parts and Level 3. An empty key has zero
        // parts, so Level is 0 and IsRootKey is false.
        return !string.IsNullOrEmpty(key) ? key.Split(KeyPartSeparator) : Array.Empty<string>();
    }
    // Public overroden methods

    /// <summary>
    /// Indicates that this key is equal to another key.
    /// </summary>
    /// <param name="obj">The other key.</param>
    /// <returns>True if both keys are equal.</returns>
    public override bool Equals(object obj)
    {
        return obj is MetaKey && Equals((MetaKey)obj);
    }
    /// <summary>
    /// Calculates the hash code for this key.
    /// </summary>
    /// <returns>The calculated hash code.</returns>
    public override int GetHashCode()
    {
        // Uses the same case-insensitive rules as Equals so that equal keys hash alike.
        return KeyComparer.GetHashCode(Key);
    }
    /// <summary>
    /// Represents this key as a string.
    /// </summary>
    /// <returns>The key as a string.</returns>
    public override string ToString()
    {
        return Key;
    }
    // Private static methods

    private static string ToKey(IEnumerable<string> keyParts)
    {
        // A null sequence yields an empty key. Null and empty parts are removed before
        // ToSafeKeyPart, so it never throws here.
        keyParts = (keyParts ?? Enumerable.Empty<string>()).Where(StringExtensions.IsNotNullOrEmpty).Select(ToSafeKeyPart);

        return string.Join(KeyPartSeparator.ToString(), keyParts);
    }
    // Public static methods

    /// <summary>
    /// Gets a safe key part.
    /// </summary>
    public static string ToSafeKeyPart(string keyPart)
    {
        if (string.IsNullOrEmpty(keyPart))
        {
            throw (new ArgumentException("The key part cannot be null or empty.", nameof(keyPart)));
        }

        // Every character other than a letter, an ASCII digit, '_' or '-' becomes '_', including
        // the separator. For example, "my key.v2" becomes "my_key_v2", so one part cannot add
        // levels.
        return UnsafeKeyPartCharacters.Replace(keyPart, "_");
    }
    // Public operators

    /// <summary>
    /// Converts a <see cref="MetaKey"/> to a <see cref="string"/>.
    /// </summary>
    /// <param name="metaKey">The <see cref="MetaKey"/>.</param>
    public static implicit operator string(MetaKey metaKey)
    {
        return metaKey.ToString();
    }
    /// <summary>
    /// Converts a <see cref="string"/> to a <see cref="MetaKey"/>.
    /// </summary>
    /// <param name="key">The <see cref="string"/>.</param>
    public static implicit operator MetaKey(string key)
    {
        return new MetaKey(key);
    }
    /// <summary>
    /// Converts a <see cref="string"/> array to a <see cref="MetaKey"/>.
    /// </summary>
    /// <param name="keyParts">The array of <see cref="string"/> representing key parts.</param>
    public static implicit operator MetaKey(string[] keyParts)
    {
        // Goes through the sanitizing constructor; a null array gives an empty key.
        return new MetaKey(keyParts);
    }
    /// <summary>
    /// Indicates whether two instances are equal.
    /// <param name="metaKey1">The first instance.</param>
    /// <param name="metaKey2">The second instance.</param>
    /// </summary>
    public static bool operator ==(MetaKey metaKey1, MetaKey metaKey2)
    {
        // Must stay consistent with Equals, which uses the same ordinal ignore-case comparison.
        return string.Equals(metaKey1.Key, metaKey2.Key, KeyComparison);
    }
    /// <summary>
    /// Indicates whether two instances are not equal.
    /// <param name="metaKey1">The first instance.</param>
    /// <param name="metaKey2">The second instance.</param>
    /// </summary>
    public static bool operator !=(MetaKey metaKey1, MetaKey metaKey2)
    {
        return !(metaKey1 == metaKey2);
    }
    /// <summary>
    /// Adds two instances.
    /// </summary>
    /// <param name="metaKey1">The first instance.</param>
    /// <param name="metaKey2">The second instance.</param>
    /// <returns>A new instances with both instances added.</returns>
    public static MetaKey operator +(MetaKey metaKey1, MetaKey metaKey2)
    {
        // Concat keeps every part of both keys in order. For example, "a.b" + "b.c" gives
        // "a.b.b.c", and "a.a" + "b" gives "a.a.b". The array conversion then sanitizes the parts.
        return metaKey1.KeyParts.Concat(metaKey2.KeyParts).ToArray();
    }
}
