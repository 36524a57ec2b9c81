namespace Velletec.MetaService.Client.Abstractions
{
    using System.Collections.Generic;

    /// <summary>
    /// An implementation of the <see cref="IEqualityComparer{T}"/> interface for <see cref="MetaKey"/>.
    /// </summary>
    public class MetaKeyComparer : IEqualityComparer<MetaKey>
    {
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <value>The <see cref="IEqualityComparer{T}"/> instance for <see cref="MetaKey"/>.</value>
        public static IEqualityComparer<MetaKey> Instance { get; } = new MetaKeyComparer();

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaKeyComparer"/> class.
        /// </summary>
        private MetaKeyComparer()
        {
        }

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <see cref="MetaKey"/> to compare.</param>
        /// <param name="y">The second object of type <see cref="MetaKey"/> to compare.</param>
        /// <returns>
        /// <c>true</c> if the specified objects are equal; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(MetaKey x, MetaKey y) => x == y;

        /// <summary>
        /// Returns a hash code for the specified <see cref="MetaKey"/>.
        /// </summary>
        /// <param name="obj">The <see cref="MetaKey"/> for which to get a hash code.</param>
        /// <returns>
        /// A hash code for the specified <see cref="MetaKey"/>.
        /// </returns>
        public int GetHashCode(MetaKey obj) => obj.GetHashCode();
    }
}
