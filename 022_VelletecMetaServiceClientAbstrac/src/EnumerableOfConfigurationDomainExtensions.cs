namespace Velletec.MetaService.Client.Abstractions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides by the set of <see cref="IEnumerable{T}"/> and <see cref="IConfigurationDomain"/>.
    /// </summary>
    public static class EnumerableOfConfigurationDomainExtensions
    {
        /// <summary>
        /// Converts the specified sequence of <see cref="IConfigurationDomain"/> instances to a dictionary.
        /// </summary>
        /// <param name="domains">Specifies the <see cref="IEnumerable{T}"/> instance to convert.</param>
        /// <returns>The <see cref="IDictionary{TKey, TValue}"/> instance that represents the specified <see cref="IEnumerable{T}"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="domains"/> is <c>null</c>.
        /// </exception>
        public static IDictionary<string, IConfigurationDomain> AsDictionary(this IEnumerable<IConfigurationDomain> domains)
        {
            if (domains == null)
            {
                throw new ArgumentNullException(nameof(domains));
            }

            // Keys come from DomainId under DomainId.IdComparer. A duplicate ID makes ToDictionary
            // throw ArgumentException, and a null ID makes it throw ArgumentNullException.
            return domains.ToDictionary(x => x.DomainId, x => x, DomainId.IdComparer);
        }
    }
}
