namespace Velletec.MetaService.Client.Abstractions
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides asynchronous LINQ-like extensions for <see cref="IEnumerable{T}"/>.
    /// </summary>
    public static class EnumerableAsyncExtensions
    {
        /// <summary>
        /// Filters a sequence with an asynchronous predicate, one element after the other, keeping the order.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="source">Specifies the sequence.</param>
        /// <param name="predicate">Specifies the predicate.</param>
        /// <returns>The elements for which the predicate returned <c>true</c>.</returns>
        public static async Task<IEnumerable<T>> WhereAsync<T>(this IEnumerable<T> source, Func<T, Task<bool>> predicate)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            var result = new List<T>();
            foreach (var element in source)
            {
                if (await predicate(element).ConfigureAwait(false))
                {
                    result.Add(element);
                }
            }

            return result;
        }
    }
}
