namespace Velletec.MetaService.Client.Configuration
{
    using System;
    using System.Linq;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;

    /// <summary>
    /// The <see cref="IConfiguration"/> extensions.
    /// </summary>
    public static class MetaServiceConfigurationExtensions
    {
        /// <summary>
        /// Adds the meta service as a configuration provider.
        /// </summary>
        /// <param name="builder">The configuration builder.</param>
        /// <param name="configureSource">[Optional] An action for configuring source such as <see cref="MetaServiceConfigurationSource"/>. Default is an empty action.</param>
        /// <returns>The <paramref name="builder"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="builder"/> is <c>null</c>.</exception>
        public static IConfigurationBuilder AddMetaService(this IConfigurationBuilder builder, Action<MetaServiceConfigurationSource> configureSource = null)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // A null action is replaced by an empty one so the source is added with default
            // settings.
            configureSource = configureSource ?? ((MetaServiceConfigurationSource source) => { });

            return builder.Add(configureSource);
        }

        /// <summary>
        /// Initializes the 'meta service configuration provider' from <paramref name="provider"/> and
        /// ensures that it is reset as soon as possible after startup.
        /// </summary>
        /// <param name="provider">The service provider.</param>
        /// <returns>The <paramref name="provider"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="provider"/> is <c>null</c>.</exception>
        /// <exception cref="InvalidOperationException">The MetaServiceConfigurationProvider was not found in the chain of confguration providers.</exception>
        public static IServiceProvider InitializeMetaServiceConfigurationProvider(this IServiceProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            // Configuration that is not an IConfigurationRoot has no provider list, so the call
            // returns without doing anything.
            var configurationRoot = provider.GetRequiredService<IConfiguration>() as IConfigurationRoot;

            if (configurationRoot == null)
            {
                return provider;
            }

            // Only the first meta service provider found is initialized, even if several were
            // added.
            var metaServiceConfigurationProvider = configurationRoot.Providers
                .FirstOrDefault(p => p is MetaServiceConfigurationProvider) as MetaServiceConfigurationProvider;

            // An IConfigurationRoot without the provider is treated as a setup error and throws,
            // not skipped like the case above.
            if (metaServiceConfigurationProvider == null)
            {
                throw new InvalidOperationException("Unable to find the MetaServiceConfigurationProvider. Please add the provider by calling 'IConfigurationBuilder.AddMetaService()' in the application startup code.");
            }

            // The provider receives the service provider here, after the container has been built.
            metaServiceConfigurationProvider.Initialize(provider);

            return provider;
        }
    }
}
