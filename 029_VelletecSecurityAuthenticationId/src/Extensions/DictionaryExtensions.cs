namespace Velletec.Security.Authentication.IdpWeb.Extensions
{
    /// <summary>
    /// Both methods return the same dictionary after changing it, or null when the source is null.
    /// </summary>
    internal static class DictionaryExtensions
    {
        /// <summary>
        /// Removes all pairs defined by a predicate.
        /// </summary>
        public static IDictionary<TKey, TValue>? RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> source, Func<KeyValuePair<TKey, TValue>, bool> predicate)
        {
            if (source is null)
            {
                return null;
            }

            // ToList copies the matches before anything is removed, which avoids changing the
            // collection while it is being enumerated.
            foreach (var item in source.Where(predicate).ToList())
            {
                source.Remove(item.Key);
            }

            return source;
        }

        /// <summary>
        /// Removes all pairs defined by a predicate.
        /// </summary>
        public static IDictionary<TKey, TValue>? RemoveAllValues<TKey, TValue>(this IDictionary<TKey, TValue> source, Func<TValue, bool> predicate)
        {
            // Forwards to RemoveAll and tests only the value of each pair.
            return source.RemoveAll(kvp => predicate(kvp.Value));
        }
    }
}
