namespace Velletec.MetaService.Client.Abstractions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides by the set of <see cref="IEnumerable{T}"/> and <see cref="IConfigurationItem"/>.
    /// </summary>
    public static class EnumerableOfConfigurationItemExtensions
    {
        /// <summary>
        /// Converts the specified sequence of <see cref="IConfigurationItem"/> instances to a dictionary.
        /// </summary>
        /// <param name="items">Specifies the <see cref="IEnumerable{T}"/> instance to convert.</param>
        /// <returns>The <see cref="IDictionary{TKey, TValue}"/> instance that represents the specified <see cref="IEnumerable{T}"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="items"/> is <c>null</c>.
        /// </exception>
        public static IDictionary<string, IConfigurationItem> AsDictionary(this IEnumerable<IConfigurationItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // A duplicate key under MetaKey.KeyComparer makes ToDictionary throw, and so does a
            // null key.
            return items.ToDictionary(x => x.Key, x => x, MetaKey.KeyComparer);
        }

        /// <summary>
        /// Gets the descendant <see cref="IConfigurationItem"/> instances.
        /// </summary>
        /// <param name="items">Specifies the <see cref="IEnumerable{T}"/> instance to scan.</param>
        /// <param name="key">Specifies the meta string key.</param>
        /// <returns>The <see cref="IEnumerable{T}"/> instance that contains the descendant <see cref="IConfigurationItem"/> instances.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="items"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="key"/> is <c>null</c> or empty.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="key"/> is missing a segment.
        /// </exception>
        public static IEnumerable<IConfigurationItem> GetItems(this IEnumerable<IConfigurationItem> items, string key) => items.GetItems(key, 1, false);

        /// <summary>
        /// Gets the descendant <see cref="IConfigurationItem"/> instances to the specific depth level.
        /// </summary>
        /// <param name="items">Specifies the <see cref="IEnumerable{T}"/> instance to scan.</param>
        /// <param name="key">Specifies the meta string key.</param>
        /// <param name="depth">Specifies the maximum number of children to include.</param>
        /// <returns>The <see cref="IEnumerable{T}"/> instance that contains the descendant <see cref="IConfigurationItem"/> instances.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="items"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="key"/> is <c>null</c> or empty.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="key"/> is missing a segment.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="depth"/> must be greater than or equal to 0.
        /// </exception>
        public static IEnumerable<IConfigurationItem> GetItems(this IEnumerable<IConfigurationItem> items, string key, int depth) => items.GetItems(key, depth, false);

        /// <summary>
        /// Gets the descendant <see cref="IConfigurationItem"/> instances.
        /// </summary>
        /// <param name="items">Specifies the <see cref="IEnumerable{T}"/> instance to scan.</param>
        /// <param name="key">Specifies the meta string key.</param>
        /// <param name="includeSelf">Specifies whether to include the item for exactly match the specified <paramref name="key"/> in the result.</param>
        /// <returns>The <see cref="IEnumerable{T}"/> instance that contains the descendant <see cref="IConfigurationItem"/> instances.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="items"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="key"/> is <c>null</c> or empty.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="key"/> is missing a segment.
        /// </exception>
        public static IEnumerable<IConfigurationItem> GetItems(this IEnumerable<IConfigurationItem> items, string key, bool includeSelf) => items.GetItems(key, 1, includeSelf);

        /// <summary>
        /// Gets the descendant <see cref="IConfigurationItem"/> instances to the specific depth level.
        /// </summary>
        /// <param name="items">Specifies the <see cref="IEnumerable{T}"/> instance to scan.</param>
        /// <param name="key">Specifies the meta string key.</param>
        /// <param name="depth">Specifies the maximum number of children to include.</param>
        /// <param name="includeSelf">Specifies whether to include the item for exactly match the specified <paramref name="key"/> in the result.</param>
        /// <returns>The <see cref="IEnumerable{T}"/> instance that contains the descendant <see cref="IConfigurationItem"/> instances.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="items"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="key"/> is <c>null</c> or empty.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="key"/> is missing a segment.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="depth"/> must be greater than or equal to 0.
        /// </exception>
        public static IEnumerable<IConfigurationItem> GetItems(this IEnumerable<IConfigurationItem> items, string key, int depth, bool includeSelf)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // Validated eagerly, before the lazy query below is built, so bad arguments throw at
            // the call and not on first enumeration.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("The key cannot be null or empty.", nameof(key));
            }

            // A depth of 0 is allowed: it yields nothing unless includeSelf is true, and then only
            // the key's own level.
            if (depth < 0)
            {
                throw new ArgumentException("The depth cannot be less than 0.", nameof(depth));
            }

            var targetKeyLevel = key.AsMetaKey().Level;
            // This is the deepest level kept. For example, a key at level 2 with depth 1 gives 3,
            // and a huge depth is clamped to int.MaxValue instead of wrapping negative.
            var maxDepthLevel = AddSafe(targetKeyLevel, depth);

            // The query is deferred: items is enumerated once per enumeration of the result. The
            // result is ordered by Key and not by level.
            return items
                .Where(x => x.IsKeyEqualsOrDescendantOf(key))
                .GroupBy(x => x.Level)
                .Where(x => includeSelf && x.Key >= targetKeyLevel || x.Key > targetKeyLevel)
                .Where(x => !(x.Key > maxDepthLevel))
                .SelectMany(x => x)
                .OrderBy(x => x.Key);
        }

        /// <summary>
        /// Gets the <see cref="IConfigurationItem"/> instances that is declared at the root of any item hierarchies.
        /// </summary>
        /// <param name="items">Specifies the <see cref="IEnumerable{T}"/> instance to scan.</param>
        /// <returns>The <see cref="IEnumerable{T}"/> instance that contains the root <see cref="IConfigurationItem"/> instances.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="items"/> is <c>null</c>.
        /// </exception>
        public static IEnumerable<IConfigurationItem> GetRootItems(this IEnumerable<IConfigurationItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // The shallowest level found in the input counts as root, not a fixed level. If the
            // input holds only items at level 3, those are returned.
            var result = items
                .GroupBy(x => x.Level)
                .OrderBy(x => x.Key)
                .FirstOrDefault();

            // An empty input gives no group, and FirstOrDefault then returns null, so the result
            // falls back to an empty sequence.
            return (result ?? Enumerable.Empty<IConfigurationItem>()).OrderBy(x => x.Key);
        }

        private static int AddSafe(int a, int b)
        {
            // These are overflow checks written without checked arithmetic. The result saturates
            // at the int bounds instead of wrapping.
            if (a > 0 && b > int.MaxValue - a)
            {
                return int.MaxValue;
            }

            if (a < 0 && b < int.MinValue - a)
            {
                return int.MinValue;
            }

            return a + b;
        }
    }
}
