using Velletec.Security.Authentication.Artifact.Client.Providers;
using System;
using System.Linq;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace Velletec.Security.Authentication.Artifact.Client
{
    /// <summary>
    /// Contains extension methods for the <seealso cref="IArtifactCreator"/> interface.
    /// </summary>
    public static class ArtifactCreatorExtensions
    {
        /// <summary>
        /// Creates an artifact.
        /// </summary>
        /// <param name="creator">The artifact creator.</param>
        /// <returns>
        /// The task object representing the asynchronous operation.<br/>
        /// The task result contains the created artifact.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">
        /// The identity key is null or empty.
        /// </exception>
        /// <exception cref="System.Net.Http.HttpRequestException">
        /// Request to the server failed.
        /// </exception>
        public static async Task<string> CreateAsync(this IArtifactCreator creator)
        {
            // CreateManyAsync(1) is asked for one artifact; First throws InvalidOperationException
            // if the response held no Artifact_ line.
            return (await creator.CreateManyAsync(1)).First();
        }
    }

    /// <summary>
    /// Contains extension methods for the <seealso cref="IArtifactCreatorFactory"/> interface.
    /// </summary>
    public static class ArtifactCreatorFactoryExtensions
    {
        /// <summary>
        /// Creates an artifact creator.
        /// </summary>
        /// <param name="factory">The artifact creator factory.</param>
        /// <param name="identityKey">The identity key.</param>
        /// <returns>A new instance of artifact creator.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="factory"/> cannot be null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The identity key cannot be null or empty.
        /// </exception>
        public static IArtifactCreator Create(this IArtifactCreatorFactory factory, string identityKey)
        {
            // The factory is checked here because the extension call would otherwise only fail
            // inside factory.Create.
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            // Throws ArgumentException for a null or empty key before the factory is used.
            var identityKeyProvider = IdentityKeyProvider.From(identityKey);
            return factory.Create(identityKeyProvider);
        }
    }
}
