namespace Velletec.MetaService.Client.Abstractions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides by the set of <see cref="IDictionary{TKey, TValue}"/> and <see cref="IConfigurationItem"/>.
    /// </summary>
    public static class DictionaryOfConfigurationItemExtensions
    {
        /// <summary>
        /// Clones a new <c>Dictionary</c> instance as specified and copies elements as is.
        /// </summary>
        /// <param name="items">Specifies the <see cref="IDictionary{TKey, TValue}"/> instance to clone.</param>
        /// <returns>The new <see cref="IDictionary{TKey, TValue}"/> instance that contains cloned items.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="items"/> is <c>null</c>.
        /// </exception>
        public static IDictionary<string, IConfigurationItem> Clone(this IDictionary<string, IConfigurationItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // This makes a shallow copy: the item objects are shared with the source, and only the
            // map is new. The key comparer is reset to MetaKey.KeyComparer whatever comparer the
            // source used.
            return items.ToDictionary(x => x.Key, x => x.Value, MetaKey.KeyComparer);
        }

        /// <summary>
        /// Gets the descendant <see cref="IConfigurationItem"/> instances.
        /// </summary>
        /// <param name="items">Specifies the <see cref="IDictionary{TKey, TValue}"/> instance to scan.</param>
        /// <param name="key">Specifies the meta string key.</param>
        /// <returns>The <see cref="IDictionary{TKey, TValue}"/> instance that contains the descendant <see cref="IConfigurationItem"/> instances.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="items"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="key"/> is <c>null</c> or empty.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="key"/> is missing a segment.
        /// </exception>
        public static IDictionary<string, IConfigurationItem> GetItems(this IDictionary<string, IConfigurationItem> items, string key) => items.GetItems(key, 1, false);

        /// <summary>
        /// Gets the descendant <see cref="IConfigurationItem"/> instances to the specific depth level.
        /// </summary>
        /// <param name="items">Specifies the <see cref="IDictionary{TKey, TValue}"/> instance to scan.</param>
        /// <param name="key">Specifies the meta string key.</param>
        /// <param name="depth">Specifies the maximum number of children to include.</param>
        /// <returns>The <see cref="IDictionary{TKey, TValue}"/> instance that contains the descendant <see cref="IConfigurationItem"/> instances.</returns>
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
        public static IDictionary<string, IConfigurationItem> GetItems(this IDictionary<string, IConfigurationItem> items, string key, int depth) => items.GetItems(key, depth, false);

        /// <summary>
        /// Gets the descendant <see cref="IConfigurationItem"/> instances.
        /// </summary>
        /// <param name="items">Specifies the <see cref="IDictionary{TKey, TValue}"/> instance to scan.</param>
        /// <param name="key">Specifies the meta string key.</param>
        /// <param name="includeSelf">Specifies whether to include the item for exactly match the specified <paramref name="key"/> in the result.</param>
        /// <returns>The <see cref="IDictionary{TKey, TValue}"/> instance that contains the descendant <see cref="IConfigurationItem"/> instances.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="items"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="key"/> is <c>null</c> or empty.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="key"/> is missing a segment.
        /// </exception>
        public static IDictionary<string, IConfigurationItem> GetItems(this IDictionary<string, IConfigurationItem> items, string key, bool includeSelf) => items.GetItems(key, 1, includeSelf);

        /// <summary>
        /// Gets the descendant <see cref="IConfigurationItem"/> instances to the specific depth level.
        /// </summary>
        /// <param name="items">Specifies the <see cref="IDictionary{TKey, TValue}"/> instance to scan.</param>
        /// <param name="key">Specifies the meta string key.</param>
        /// <param name="depth">Specifies the maximum number of children to include.</param>
        /// <param name="includeSelf">Specifies whether to include the item for exactly match the specified <paramref name="key"/> in the result.</param>
        /// <returns>The <see cref="IDictionary{TKey, TValue}"/> instance that contains the descendant <see cref="IConfigurationItem"/> instances.</returns>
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
        public static IDictionary<string, IConfigurationItem> GetItems(this IDictionary<string, IConfigurationItem> items, string key, int depth, bool includeSelf)
        {
            // The key and depth checks happen in the enumerable overload called next.
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // Only the values are scanned, so the dictionary's own keys are ignored and the result
            // is re-keyed by each item's Key. AsDictionary throws if two values share a key under
            // MetaKey.KeyComparer.
            return items.Values.GetItems(key, depth, includeSelf).AsDictionary();
        }

        /// <summary>
        /// Gets the <see cref="IConfigurationItem"/> instances that is declared at the root of any item hierarchies.
        /// </summary>
        /// <param name="items">Specifies the <see cref="IDictionary{TKey, TValue}"/> instance to scan.</param>
        /// <returns>The <see cref="IDictionary{TKey, TValue}"/> instance that contains the root <see cref="IConfigurationItem"/> instances.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="items"/> is <c>null</c>.
        /// </exception>
        public static IDictionary<string, IConfigurationItem> GetRootItems(this IDictionary<string, IConfigurationItem> items)
        {
            // Fails early on null rather than inside the enumerable overload.
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // The results are re-keyed by item Key, just as in GetItems.
            return items.Values.GetRootItems().AsDictionary();
        }
    }
}
