/*
 * Adds the syslog client to an ILoggingBuilder. Each overload checks the builder for null and
 * registers its delegates for SysLogClientOptions, SysLogLoggerOptions or both. It then calls the
 * parameterless overload, the only one that registers services: it adds the core syslog services
 * to the builder's collection and SysLogLoggerProvider as a logging provider. Every overload
 * returns the same builder for chaining.
 */
using System;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Velletec.SysLog.Client;
using Velletec.SysLog.Client.Options;

namespace Microsoft.Extensions.DependencyInjection;

public static class SysLogClientLoggingBuilderExtensions
{
    /// <summary>
    ///     Add SysLogClient to logging pipeline
    /// </summary>
    /// <exception cref="ArgumentNullException"> </exception>
    public static ILoggingBuilder AddSysLog(this ILoggingBuilder builder)
    {
        if (builder == null) throw new ArgumentNullException(nameof(builder));

        // Registers the core services on the builder's own collection, so ISysLogger and related
        // types resolve from the same container as the provider.
        builder.Services.AddSysLog();

        // TryAddEnumerable skips this descriptor if the same provider implementation is already
        // registered. Calling AddSysLog twice therefore yields one SysLogLoggerProvider, and other
        // ILoggerProvider registrations stay in place.
        ServiceCollectionDescriptorExtensions.TryAddEnumerable(builder.Services, ServiceDescriptor.Singleton<ILoggerProvider, SysLogLoggerProvider>());

        return builder;
    }

    /// <summary>
    ///     Add SysLogClient to logging pipeline
    /// </summary>
    /// <exception cref="ArgumentNullException"> </exception>
    public static ILoggingBuilder AddSysLog(this ILoggingBuilder builder, Action<SysLogClientOptions> configure)
    {
        if (builder == null) throw new ArgumentNullException(nameof(builder));

        // The delegate is registered before the core services. When several Configure calls set
        // the same option, they run in registration order, so the last one wins.
        OptionsServiceCollectionExtensions.Configure(builder.Services, configure);
        builder.AddSysLog();

        return builder;
    }

    /// <summary>
    ///     Add SysLogClient to logging pipeline
    /// </summary>
    /// <exception cref="ArgumentNullException"> </exception>
    public static ILoggingBuilder AddSysLog(
        this ILoggingBuilder builder,
        Action<SysLogClientOptions> configureClient,
        Action<SysLogLoggerOptions> configureLogger
    )
    {
        if (builder == null) throw new ArgumentNullException(nameof(builder));

        OptionsServiceCollectionExtensions.Configure(builder.Services, configureClient);
        // Client and logger options are configured independently. Each delegate runs when its
        // option type is first built.
        OptionsServiceCollectionExtensions.Configure(builder.Services, configureLogger);
        builder.AddSysLog();

        return builder;
    }

    /// <summary>
    ///     Add SysLogClient to logging pipeline
    /// </summary>
    /// <exception cref="ArgumentNullException"> </exception>
    public static ILoggingBuilder AddSysLog(
        this ILoggingBuilder builder,
        Action<SysLogClientOptions, IServiceProvider> configure
    )
    {
        if (builder == null) throw new ArgumentNullException(nameof(builder));

        // The two-argument delegate receives the IServiceProvider as a dependency when the options
        // are built, so configuration can read other registered services.
        OptionsServiceCollectionExtensions.AddOptions<SysLogClientOptions>(builder.Services).Configure(configure);
        builder.AddSysLog();

        return builder;
    }

    /// <summary>
    ///     Add SysLogClient to logging pipeline
    /// </summary>
    /// <exception cref="ArgumentNullException"> </exception>
    public static ILoggingBuilder AddSysLog(
        this ILoggingBuilder builder,
        Action<SysLogClientOptions, IServiceProvider> configureClient,
        Action<SysLogLoggerOptions, IServiceProvider> configureLogger
    )
    {
        if (builder == null) throw new ArgumentNullException(nameof(builder));

        OptionsServiceCollectionExtensions.AddOptions<SysLogClientOptions>(builder.Services).Configure(configureClient);
        // Both delegates get the container, resolved separately for each option type.
        OptionsServiceCollectionExtensions.AddOptions<SysLogLoggerOptions>(builder.Services).Configure(configureLogger);
        builder.AddSysLog();

        return builder;
    }
}
