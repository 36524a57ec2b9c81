using Microsoft.Extensions.DependencyInjection.Extensions;
using Velletec.Security.Authentication.Artifact.Client;
using Velletec.Security.Authentication.Artifact.Client.Providers;
using System;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Contains extension methods for adding Velletec's artifact client to a service collection.
    /// </summary>
    public static class ArtifactClientServiceCollectionExtensions
    {
        /// <summary>
        /// Adds the artifact creator to a service collection.
        /// </summary>
        /// <param name="services">The service collection the artifact service will be added to.</param>
        /// <returns>The service collection with the artifact creator added.</returns>
        /// <remarks>
        /// Upon successful completion of this method, the following services are added to the service collection:<br/> 
        /// - <seealso cref="IArtifactCreator"/> <br/>
        /// - <seealso cref="IIdentityKeyProvider"/> <br/>
        /// The lifetime of the <seealso cref="IArtifactCreator"/> service is singleton.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="services"/> cannot be null.
        /// </exception>
        public static IServiceCollection AddArtifactCreator(this IServiceCollection services)
        {
            // Delegates to the generic overload with PrincipalIdentityKeyProvider as the key
            // provider, so the null check on services happens there.
            return services.AddArtifactCreator<PrincipalIdentityKeyProvider>();
        }

        /// <summary>
        /// Adds the artifact creator to a service collection.
        /// </summary>
        /// <typeparam name="TIdentityKeyProvider">
        /// The type of the identity key provider.
        /// </typeparam>
        /// <param name="services">The service collection the artifact creator will be added to.</param>
        /// <returns>The service collection with the artifact creator added.</returns>
        /// <remarks>
        /// Upon successful completion of this method, the following services are added to the service collection:<br/> 
        /// - <seealso cref="IArtifactCreator"/> <br/>
        /// - <seealso cref="IIdentityKeyProvider"/> <br/>
        /// The lifetime of the <seealso cref="IArtifactCreator"/>service is singleton.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="services"/> cannot be null.
        /// </exception>
        public static IServiceCollection AddArtifactCreator<TIdentityKeyProvider>(this IServiceCollection services)
            where TIdentityKeyProvider : class, IIdentityKeyProvider
        {
            // Checked before any registration so a null collection fails without partially
            // registering services.
            if (services == null) throw new ArgumentNullException(nameof(services));

            // ReSharper disable once StringLiteralTypo
            services.AddHttpClient("Velletec.Security.Authentication.Artifact.Client");
            // TryAdd keeps any implementation registered earlier, so an application can replace
            // the creator by registering its own before calling this method.
            services.TryAddSingleton<IArtifactCreator, DefaultArtifactCreator>();
            // The factory shares the same URI provider and client factory, so creators built for
            // other identity keys reach the same identity provider.
            services.TryAddSingleton<IArtifactCreatorFactory, DefaultArtifactCreatorFactory>();
            // If an IIdentityKeyProvider is already registered, TIdentityKeyProvider is ignored
            // and the existing registration wins.
            services.TryAddSingleton<IIdentityKeyProvider, TIdentityKeyProvider>();
            // All three registration methods add this provider with TryAdd, so calling several of
            // them still leaves one shared singleton and one configuration lookup.
            services.TryAddSingleton<IIdentityProviderUriProvider, IdentityProviderUriProvider>();
            return services;
        }

        /// <summary>
        /// Adds the artifact resolver to a service collection.
        /// </summary>
        /// <param name="services">The service collection the artifact resolver will be added to.</param>
        /// <returns>The service collection with the artifact resolver added.</returns>
        /// <remarks>
        /// Upon successful completion of this method, the following services are added to the service collection:<br/> 
        /// - <seealso cref="IArtifactResolver"/> <br/>
        /// - <seealso cref="IIdentityKeyProvider"/> <br/>
        /// The lifetime of the <seealso cref="IArtifactResolver"/> service is singleton.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="services"/> cannot be null.
        /// </exception>
        public static IServiceCollection AddArtifactResolver(this IServiceCollection services)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));

            // ReSharper disable once StringLiteralTypo
            services.AddHttpClient("Velletec.Security.Authentication.Artifact.Client");
            // The resolver does not need an identity key provider, so none is registered here.
            services.TryAddSingleton<IArtifactResolver, DefaultArtifactResolver>();
            services.TryAddSingleton<IIdentityProviderUriProvider, IdentityProviderUriProvider>();
            return services;
        }

        /// <summary>
        /// Adds the identity manager to a service collection.
        /// </summary>
        /// <param name="services">The service collection the identity manager will be added to.</param>
        /// <returns>The service collection with the identity manager added.</returns>
        /// <remarks>
        /// Upon successful completion of this method, the following services are added to the service collection:<br/> 
        /// - <seealso cref="IIdentityManager"/> <br/> 
        /// The lifetime of the <seealso cref="IIdentityManager"/> service is singleton.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="services"/> cannot be null.
        /// </exception>
        public static IServiceCollection AddIdentityManager(this IServiceCollection services)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));

            // ReSharper disable once StringLiteralTypo
            services.AddHttpClient("Velletec.Security.Authentication.Artifact.Client");
            // The identity manager resolves its URI provider, domain id provider and runtime
            // information from the container; the last two are optional constructor parameters.
            services.TryAddSingleton<IIdentityManager, DefaultIdentityManager>();
            services.TryAddSingleton<IIdentityProviderUriProvider, IdentityProviderUriProvider>();
            return services;
        }
    }
}
