/*
 * Registers the MetaService client in a service collection and adds keyed IConfiguration views for
 * configuration domains. Most services are taken from the bound MetaServiceClientOptions, read
 * from IOptions on first resolution, so every configure action registered before then applies.
 * TryAdd keeps an earlier registration of the same service, while Replace swaps out the first
 * existing one. A repeated AddMetaService call therefore changes only the Replace entries. The
 * configure overloads register their action and then run the base registration.
 */
using System;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Velletec.MetaService.Client;
using Velletec.MetaService.Client.Abstractions;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection
{
    using Abstractions = Velletec.MetaService.Client.Abstractions;
    using Options = Velletec.MetaService.Client.Options;
    using Providers = Velletec.MetaService.Client.Providers;
    using Sources = Velletec.MetaService.Client.Sources;
    using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;
    using IConfigurationSource = Velletec.MetaService.Client.IConfigurationSource;

    /// <summary>
    /// Extensions for <see cref="IServiceCollection"/>.
    /// </summary>
    public static class MetaServiceClientServiceCollectionExtensions
    {
        /// <summary>
        /// Adds server side Velletec MetaService.
        /// </summary>
        /// <param name="services">The <see cref="IServiceCollection"/>.</param>
        /// <returns>The <paramref name="services"/>.</returns>
        public static IServiceCollection AddMetaService(this IServiceCollection services)
        {
            if (services is null)
                throw new ArgumentNullException(nameof(services));

            #region Options

            // Registers PostConfigureMetaServiceClientOptions for whichever options-configuration
            // interfaces it implements.
            services
                .ConfigureOptions<Options.PostConfigureMetaServiceClientOptions>();

            // The service type is the declared type of the options property, and an existing
            // registration for it wins.
            services.TryAdd(
                ServiceDescriptor.Singleton(
                    x => x.GetRequiredService<IOptions<Options.MetaServiceClientOptions>>().Value.ApplicationKeyProvider));

            // Replace rather than TryAdd, so the cache options always come from the bound options
            // object.
            services.Replace(
                ServiceDescriptor.Singleton<Options.ICacheOptions>(
                    x => x.GetRequiredService<IOptions<Options.MetaServiceClientOptions>>().Value.Cache));

            #endregion

            #region Configuration Domain

            // Configuration Domain
            services.TryAddSingleton<IConfigurationDomainAccessor, ConfigurationDomainAccessor>();
            services.TryAddSingleton<IConfigurationDomainIdProvider, Providers.ConfigurationDomainIdProvider>();
            services.TryAdd(
                ServiceDescriptor.Singleton(
                    x => x.GetRequiredService<IOptions<Options.MetaServiceClientOptions>>().Value.DomainProvider));

            #endregion

            #region Configuration Reader/Writer

            // Configuration reader
            services.Replace(ServiceDescriptor.Singleton<IConfigurationManager, ConfigurationManagerFactory>());
            // Readers are scoped while the reader factory is a singleton.
            services.Replace(ServiceDescriptor.Singleton<IConfigurationReaderFactory, ConfigurationReaderFactory>());
            services.Replace(ServiceDescriptor.Scoped<IConfigurationReader, ScopedConfigurationReader>());

            // Configuration sources
            services.Replace(ServiceDescriptor.Singleton<IConfigurationSource, Sources.ConfigurationSourceFactory>());
            // Only added if nothing else registered IMemorySourceOptions first.
            services.TryAdd(
                ServiceDescriptor.Singleton<Options.IMemorySourceOptions>(
                    x => x.GetRequiredService<IOptions<Options.MetaServiceClientOptions>>().Value.MemorySource));

            // Configuration writer
            services.Replace(ServiceDescriptor.Singleton<IConfigurationWriterFactory, ConfigurationWriterFactory>());
            // Transient, so each resolution gets a new writer.
            services.Replace(ServiceDescriptor.Transient<IConfigurationWriter, TransientConfigurationWriter>());

            #endregion

            #region Cultures

            // Culture provider
            services.TryAdd(
                ServiceDescriptor.Singleton(
                    x => x.GetRequiredService<IOptions<Options.MetaServiceClientOptions>>().Value.CultureProvider));

            #endregion

            #region Events

            // Cache and reset events both come from the Events object of the bound options.
            services.Replace(ServiceDescriptor.Singleton<Velletec.MetaService.Client.Events.ICacheEvents>(x => x.GetRequiredService<IOptions<Options.MetaServiceClientOptions>>().Value.Events.Cache));
            services.Replace(ServiceDescriptor.Singleton<Velletec.MetaService.Client.Events.IResetEvents>(x => x.GetRequiredService<IOptions<Options.MetaServiceClientOptions>>().Value.Events.Reset));

            #endregion

            #region URIs

            // URIs
            services.TryAdd(
                ServiceDescriptor.Singleton(
                    x => x.GetRequiredService<IOptions<Options.MetaServiceClientOptions>>().Value.MetaServiceLocalUriProvider));
            services.TryAdd(
                ServiceDescriptor.Singleton(
                    x => x.GetRequiredService<IOptions<Options.MetaServiceClientOptions>>().Value.MetaServiceUriProvider));

            #endregion

            // Unit-testing settings come from the bound options and replace any earlier
            // registration.
            services.Replace(
                ServiceDescriptor.Singleton<Options.IUnitTestingOptions>(
                    x => x.GetRequiredService<IOptions<Options.MetaServiceClientOptions>>().Value.UnitTesting));

            services.Replace(ServiceDescriptor.Singleton<IUserConfigurationSource, Sources.UserConfigurationSourceFactory>());

            return services;
        }

        /// <summary>
        /// Adds server side Velletec MetaService.
        /// </summary>
        /// <param name="services">The <see cref="IServiceCollection"/>.</param>
        /// <param name="configure">The configure action.</param>
        /// <returns>The <paramref name="services"/>.</returns>
        public static IServiceCollection AddMetaService(this IServiceCollection services, Action<Options.MetaServiceClientOptions> configure)
        {
            if (services is null)
                throw new ArgumentNullException(nameof(services));
            if (configure is null)
                throw new ArgumentNullException(nameof(configure));

            // The action is registered for the default options name before the services that read
            // those options.
            services.Configure(configure);
            services.AddMetaService();

            return services;
        }

        /// <summary>
        /// Adds server side Velletec MetaService.
        /// </summary>
        /// <param name="services">The <see cref="IServiceCollection"/>.</param>
        /// <param name="configure">The configure action.</param>
        /// <returns>The <paramref name="services"/>.</returns>
        public static IServiceCollection AddMetaService(this IServiceCollection services, Action<Options.MetaServiceClientOptions, IServiceProvider> configure)
        {
            if (services is null)
                throw new ArgumentNullException(nameof(services));
            if (configure is null)
                throw new ArgumentNullException(nameof(configure));

            // The IServiceProvider is supplied as an options dependency, so the action can read
            // other services when the options are first built.
            services.AddOptions<Options.MetaServiceClientOptions>()
                .Configure(configure);
            services.AddMetaService();

            return services;
        }

        /// <summary>
        /// Order does not matter, because each factory resolves the other registration lazily.
        /// </summary>
        public static IServiceCollection AddDomainConfiguration(this IServiceCollection services, ServiceLifetime lifetime = ServiceLifetime.Transient)
        {
            return services
                .AddDomainOnlyConfiguration(lifetime)
                .AddDomainOverrideConfiguration(lifetime);
        }

        public static IServiceCollection AddDomainOverrideConfiguration(this IServiceCollection services, ServiceLifetime lifetime = ServiceLifetime.Transient)
        {
            // Under the "SystemAndDomain" key, returns the root configuration alone when there is
            // no domain view. Otherwise the domain section is layered after it, so its values win:
            // with X=0 and Domains:acme:X=1 and domain "acme", X reads 1.
            services.TryAdd(
                new ServiceDescriptor(typeof(IConfiguration), "SystemAndDomain", (sp, _key) =>
                {
                    var systemConfig = sp.GetRequiredService<IConfiguration>();
                    var overrideConfig = sp.GetKeyedService<IConfiguration>("Domain");

                    return overrideConfig == null
                        ? systemConfig
                        : new ConfigurationBuilder()
                            .AddConfiguration(systemConfig)
                            .AddConfiguration(overrideConfig)
                            .Build();
                }, lifetime));

            return services;
        }

        /// <summary>
        /// With the default Transient lifetime the domain ID is looked up on each resolution; a
        /// Singleton lifetime would keep the first domain's section.
        /// </summary>
        public static IServiceCollection AddDomainOnlyConfiguration(this IServiceCollection services, ServiceLifetime lifetime = ServiceLifetime.Transient)
        {
            services.TryAdd(
                new ServiceDescriptor(typeof(IConfiguration), "Domain", (sp, _key) =>
                {
                    // Yields null when no IConfigurationDomainIdProvider is registered or the ID
                    // is empty, and the "SystemAndDomain" factory then falls back to the root
                    // configuration.
                    var domainId = sp.GetService<IConfigurationDomainIdProvider>()?.GetOrDefault();
                    if (string.IsNullOrEmpty(domainId))
                        return null;

                    var config = sp.GetRequiredService<IConfiguration>();
                    // Maps domain "acme" to section "Domains:acme"; a missing section comes back
                    // empty rather than null.
                    return config.GetSection(ConfigurationPath.Combine("Domains", domainId));
                }, lifetime));

            return services;
        }
    }
}
