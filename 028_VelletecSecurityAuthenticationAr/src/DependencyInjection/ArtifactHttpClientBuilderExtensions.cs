/*
 * Registers an artifact message handler on a named or typed HttpClient pipeline. Each overload
 * checks its arguments when it is called, then adds a factory that the HttpClient factory runs
 * whenever it builds a handler chain. The overloads differ only in where the artifact creator
 * comes from: straight from the container, or from the registered creator factory fed an identity
 * key provider. The same options instance, possibly null, is captured and handed to every handler
 * built.
 */
using Microsoft.Extensions.DependencyInjection;
using Velletec.Security.Authentication.Artifact.Client;
using Velletec.Security.Authentication.Artifact.Client.Providers;
using System;

#nullable enable
namespace Velletec.Security.Authentication.Artifact.Client.DependencyInjection
{
	public static class ArtifactHttpClientBuilderExtensions
	{
		public static IHttpClientBuilder AddArtifactHandler(this IHttpClientBuilder builder, ArtifactHandlerOptions? options = null)
		{
			if (builder == null)
			{
				throw new ArgumentNullException(nameof(builder));
			}

			// The creator is resolved from the container each time a handler chain is built, so
			// its lifetime follows that container registration.
			return builder.AddHttpMessageHandler(serviceProvider =>
			{
				var artifactCreator = serviceProvider.GetRequiredService<IArtifactCreator>();
				return new ArtifactHandler(artifactCreator, options);
			});
		}

		public static IHttpClientBuilder AddArtifactHandler(this IHttpClientBuilder builder, IIdentityKeyProvider identityKeyProvider, ArtifactHandlerOptions? options = null)
		{
			if (builder == null)
			{
				throw new ArgumentNullException(nameof(builder));
			}
			if (identityKeyProvider == null)
			{
				throw new ArgumentNullException(nameof(identityKeyProvider));
			}

			// The one provider instance passed here is captured and reused by every handler this
			// registration creates.
			return builder.AddHttpMessageHandler(serviceProvider =>
			{
				var artifactCreatorFactory = serviceProvider.GetRequiredService<IArtifactCreatorFactory>();
				var artifactCreator = artifactCreatorFactory.Create(identityKeyProvider);
				return new ArtifactHandler(artifactCreator, options);
			});
		}

		public static IHttpClientBuilder AddArtifactHandler(this IHttpClientBuilder builder, Func<IServiceProvider, IIdentityKeyProvider> identityKeyProviderFactory, ArtifactHandlerOptions? options = null)
		{
			if (builder == null)
			{
				throw new ArgumentNullException(nameof(builder));
			}
			if (identityKeyProviderFactory == null)
			{
				throw new ArgumentNullException(nameof(identityKeyProviderFactory));
			}

			return builder.AddHttpMessageHandler(serviceProvider =>
			{
				var artifactCreatorFactory = serviceProvider.GetRequiredService<IArtifactCreatorFactory>();
				// The provider factory runs again each time a handler chain is built, so it can
				// draw on services from the provider doing the build.
				var identityKeyProvider = identityKeyProviderFactory.Invoke(serviceProvider);
				var artifactCreator = artifactCreatorFactory.Create(identityKeyProvider);
				return new ArtifactHandler(artifactCreator, options);
			});
		}
	}
}
