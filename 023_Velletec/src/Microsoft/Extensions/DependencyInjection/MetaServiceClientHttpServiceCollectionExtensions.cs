using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client.Http.Options;
using System;
using Velletec.MetaService.Client.Options;
using Velletec.MetaService.Client;
using Velletec.MetaService.Client.Http.Providers;
using Velletec.MetaService.Client.Abstractions;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class MetaServiceClientHttpServiceCollectionExtensions
    {
        /// <summary>
        /// Adds the meta service client with domain resolution from the current HTTP context.
        /// </summary>
        /// <param name="services">
        /// An instance of <see cref="IServiceCollection"/>.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IServiceCollection"/> that can be used to further
        /// configure the application.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="services"/> is <c>null</c>.
        /// </exception>
        public static IServiceCollection AddMetaServiceInHttpContext(this IServiceCollection services)
        {
            if (services is null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            // This registers the step that fills in the default domain provider. In the overloads
            // below it is registered after the caller's delegate, so it runs later and keeps any
            // DomainProvider the caller set.
            services.ConfigureOptions<ConfigureMetaServiceClientOptions>();

            // HttpContextConfigurationDomainProvider needs IHttpContextAccessor.
            // AddHttpContextAccessor uses TryAdd, so calling it again has no effect.
            services.AddHttpContextAccessor();
            services.AddMetaService();

            return services;
        }

        /// <summary>
        /// Adds the meta service client with domain resolution from the current HTTP context.
        /// </summary>
        /// <param name="services">
        /// An instance of <see cref="IServiceCollection"/>.
        /// </param>
        /// <param name="configure">
        /// A delegate used to configure <see cref="MetaServiceClientOptions"/>.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IServiceCollection"/> that can be used to further
        /// configure the application.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="services"/> is <c>null</c>.
        /// -or-
        /// <paramref name="configure"/> is <c>null</c>.
        /// </exception>
        public static IServiceCollection AddMetaServiceInHttpContext(this IServiceCollection services, Action<MetaServiceClientOptions> configure)
        {
            if (services is null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            if (configure is null)
            {
                throw new ArgumentNullException(nameof(configure));
            }

            // The caller's delegate is registered first. It runs before the default-provider step,
            // so a DomainProvider it assigns is kept.
            services.Configure(configure);

            AddMetaServiceInHttpContext(services);

            return services;
        }

        /// <summary>
        /// Adds the meta service client with domain resolution from the current HTTP context.
        /// </summary>
        /// <param name="services">
        /// An instance of <see cref="IServiceCollection"/>.
        /// </param>
        /// <param name="configure">
        /// A delegate used to configure <see cref="MetaServiceClientOptions"/>.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IServiceCollection"/> that can be used to further
        /// configure the application.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="services"/> is <c>null</c>.
        /// -or-
        /// <paramref name="configure"/> is <c>null</c>.
        /// </exception>
        public static IServiceCollection AddMetaServiceInHttpContext(this IServiceCollection services, Action<MetaServiceClientOptions, IServiceProvider> configure)
        {
            if (services is null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            if (configure is null)
            {
                throw new ArgumentNullException(nameof(configure));
            }

            // Same ordering as the overload above. This delegate can also resolve services to
            // build its own DomainProvider.
            services.AddOptions<MetaServiceClientOptions>().Configure(configure);

            AddMetaServiceInHttpContext(services);

            return services;
        }
    }
}
