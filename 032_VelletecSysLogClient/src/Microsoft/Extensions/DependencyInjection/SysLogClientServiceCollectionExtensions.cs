/*
 * Registers the syslog client in a service collection. The parameterless AddSysLog adds a
 * configuration class for SysLogClientOptions. It then exposes the options' providers, target
 * settings and unit-testing settings as singletons, each produced by a factory reading
 * IOptions<SysLogClientOptions>.Value. The delegate overloads register their configuration first
 * and then call it. Every registration goes through TryAdd, so a service type already registered
 * by the application keeps its registration and repeated calls add nothing.
 */
using System;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Velletec.SysLog.Client;
using Velletec.SysLog.Client.Abstractions;
using Velletec.SysLog.Client.Options;
using Velletec.SysLog.Client.Targets;

namespace Microsoft.Extensions.DependencyInjection;

public static class SysLogClientServiceCollectionExtensions
{
    /// <summary>
    ///     Add ability to inject ISysLog to application
    /// </summary>
    /// <exception cref="ArgumentNullException"> </exception>
    public static IServiceCollection AddSysLog(this IServiceCollection services)
    {
        if (services == null) throw new ArgumentNullException(nameof(services));

        // ConfigureOptions registers this class under each options-setup interface it implements,
        // so its logic runs whenever SysLogClientOptions is built.
        services.ConfigureOptions<PostConfigureSysLogClientOptions>();

        // The factory runs on first resolution and the result is cached as a singleton. Later
        // replacement of the provider inside the options is not seen through this registration.
        ServiceCollectionDescriptorExtensions.TryAdd(services, ServiceDescriptor.Singleton<IDefaultContextProvider>(x => x.GetRequiredService<IOptions<SysLogClientOptions>>()
            .Value.DefaultContextProvider));

        ServiceCollectionDescriptorExtensions.TryAdd(services, ServiceDescriptor.Singleton<IDefaultFacilityProvider>(x => x.GetRequiredService<IOptions<SysLogClientOptions>>()
            .Value.DefaultFacilityProvider));

        ServiceCollectionDescriptorExtensions.TryAdd(services, ServiceDescriptor.Singleton<IDefaultSourceProvider>(x => x.GetRequiredService<IOptions<SysLogClientOptions>>()
            .Value.DefaultSourceProvider));

        // SysLogger<T> asks this factory for a new builder on every call.
        ServiceCollectionDescriptorExtensions.TryAdd(services, ServiceDescriptor.Singleton<ISysLoggerFactory, SysLoggerFactory>());

        // Open-generic registration: ISysLogger<Foo> resolves to SysLogger<Foo>, with one
        // singleton per closed type.
        ServiceCollectionDescriptorExtensions.TryAdd(services, ServiceDescriptor.Singleton(typeof(ISysLogger<>), typeof(SysLogger<>)));

        ServiceCollectionDescriptorExtensions.TryAdd(services, ServiceDescriptor.Singleton(typeof(ISysLogger), typeof(SysLogger)));

        // An ISysLoggerTarget registered earlier by the application takes precedence over
        // SysLoggerTargetFactory because of TryAdd.
        ServiceCollectionDescriptorExtensions.TryAdd(services, ServiceDescriptor.Singleton<ISysLoggerTarget, SysLoggerTargetFactory>());

        ServiceCollectionDescriptorExtensions.TryAdd(services, ServiceDescriptor.Singleton<ISysLoggerTargetOptions>(x => x.GetRequiredService<IOptions<SysLogClientOptions>>()
            .Value.SysLoggerTarget));

        // Reads SysLoggerTarget.Asynchronous, so SysLoggerTarget must be non-null when this is
        // resolved, or the factory throws a NullReferenceException.
        ServiceCollectionDescriptorExtensions.TryAdd(services, ServiceDescriptor.Singleton<IAsynchronousOptions>(x => x.GetRequiredService<IOptions<SysLogClientOptions>>()
            .Value.SysLoggerTarget.Asynchronous));

        ServiceCollectionDescriptorExtensions.TryAdd(services, ServiceDescriptor.Singleton<ISysLogLevelProvider>(x => x.GetRequiredService<IOptions<SysLogClientOptions>>()
            .Value.SysLogLevelProvider));

        ServiceCollectionDescriptorExtensions.TryAdd(services, ServiceDescriptor.Singleton<ISysLogUriProvider>(x => x.GetRequiredService<IOptions<SysLogClientOptions>>()
            .Value.SysLogUriProvider));

        ServiceCollectionDescriptorExtensions.TryAdd(
            services,
            ServiceDescriptor.Singleton<IUnitTestingOptions>(x => x.GetRequiredService<IOptions<SysLogClientOptions>>()
                .Value.UnitTesting)
        );

        return services;
    }

    /// <summary>
    ///     Add ability to inject ISysLog to application
    /// </summary>
    /// <exception cref="ArgumentNullException"> </exception>
    public static IServiceCollection AddSysLog(this IServiceCollection services, Action<SysLogClientOptions> configure)
    {
        // Only configure is validated here. The delegate is registered before the core services
        // are added.
        if (configure == null) throw new ArgumentNullException(nameof(configure));

        OptionsServiceCollectionExtensions.Configure(services, configure);
        services.AddSysLog();

        return services;
    }

    /// <summary>
    ///     Add ability to inject ISysLog to application
    /// </summary>
    /// <exception cref="ArgumentNullException"> </exception>
    public static IServiceCollection AddSysLog(
        this IServiceCollection services,
        Action<SysLogClientOptions, IServiceProvider> configure
    )
    {
        if (configure == null) throw new ArgumentNullException(nameof(configure));

        // The delegate gets the IServiceProvider as a dependency, resolved when the options are
        // first created.
        OptionsServiceCollectionExtensions.AddOptions<SysLogClientOptions>(services).Configure(configure);
        services.AddSysLog();

        return services;
    }
}
