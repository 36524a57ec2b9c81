namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// Provides extensions for strings used as keys and domain IDs.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Converts a string key to a <see cref="MetaKey"/>.
        /// </summary>
        /// <param name="key">Specifies the key.</param>
        /// <returns>The <see cref="MetaKey"/> value.</returns>
        public static MetaKey AsMetaKey(this string key) => new MetaKey(key);

        /// <summary>
        /// Determines whether a string is neither <c>null</c> nor empty.
        /// </summary>
        /// <param name="value">Specifies the string.</param>
        /// <returns><c>true</c> if the string has at least one character.</returns>
        public static bool IsNotNullOrEmpty(this string value) => !string.IsNullOrEmpty(value);

        /// <summary>
        /// Determines whether a domain ID is the system domain ID ("*").
        /// </summary>
        /// <param name="domainId">Specifies the domain ID.</param>
        /// <returns><c>true</c> if the ID is the system domain ID.</returns>
        public static bool IsSystemDomainId(this string domainId) => new DomainId(domainId).IsSystem;
    }
}
