using System;

namespace Velletec.Security.Authentication.Artifact.Client.Providers
{
    /// <summary>
    /// Represents a provider for single identity key.
    /// </summary>
    public class IdentityKeyProvider : IIdentityKeyProvider
    {
        private readonly string _identityKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityKeyProvider"/> class.
        /// </summary>
        /// <param name="identityKey">The identity key to manage the artifact.</param>
        /// <exception cref="ArgumentException">
        /// The identity key cannot be null or empty.
        /// </exception>
        public IdentityKeyProvider(string identityKey)
        {
            // Checked here so the key provider never returns an empty key; the creator depends on
            // that.
            if (string.IsNullOrEmpty(identityKey)) throw new ArgumentException("The identity key cannot be null or empty.",
                nameof(identityKey));
            _identityKey = identityKey;
        }

        /// <inheritdoc/>
        public string Get() => _identityKey;

        /// <summary>
        /// Creates an instance of the identity key provider from a given identity key.
        /// </summary>
        /// <param name="identityKey">The identity key.</param>
        /// <returns>An instance of the identity key provider.</returns>
        public static IIdentityKeyProvider From(string identityKey) => new IdentityKeyProvider(identityKey);
    }
}
