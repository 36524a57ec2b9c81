/*
 * Registers the SysLog logging provider on an ILoggingBuilder together with a request-aware
 * default context provider. Every overload first applies its caller's configuration to the
 * options, then calls the parameterless overload. That overload adds the HTTP context accessor,
 * then the options configurer that fills in a missing default context provider, and finally
 * AddSysLog. Option configurations run in registration order, so a DefaultContextProvider supplied
 * by the caller is set before the configurer runs and is kept.
 */
using Microsoft.Extensions.Logging;
using Velletec.SysLog.Client.Http.Options;
using Velletec.SysLog.Client.Options;
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Extension methods for integration of the SysLog logging provider to <see cref="ILoggingBuilder"/>.
    /// </summary>
    public static class SysLogClientHttpLoggingBuilderExtensions
    {
        public static ILoggingBuilder AddSysLogInHttpContext(this ILoggingBuilder builder)
        {
            if (builder is null)
                throw new ArgumentNullException(nameof(builder));

            // The request-aware provider reads the request through the accessor.
            builder.Services.AddHttpContextAccessor();
            // Runs after any Configure action registered before this call, so it supplies the
            // request-based provider only when none was set.
            builder.Services.ConfigureOptions<ConfigureSysLogClientOptions>();

            builder.AddSysLog();

            return builder;
        }

        public static ILoggingBuilder AddSysLogInHttpContext(this ILoggingBuilder builder, Action<SysLogClientOptions> configure)
        {
            if (builder is null)
                throw new ArgumentNullException(nameof(builder));

            // Registered before the shared path so the caller's settings, including any
            // DefaultContextProvider, are applied first.
            builder.Services.Configure(configure);

            builder.AddSysLogInHttpContext();

            return builder;
        }

        public static ILoggingBuilder AddSysLogInHttpContext(this ILoggingBuilder builder, Action<SysLogClientOptions> configureClient, Action<SysLogLoggerOptions> configureLogger)
        {
            if (builder is null)
                throw new ArgumentNullException(nameof(builder));

            builder.Services.Configure(configureClient);
            builder.Services.Configure(configureLogger);

            builder.AddSysLogInHttpContext();

            return builder;
        }

        public static ILoggingBuilder AddSysLogInHttpContext(this ILoggingBuilder builder, Action<SysLogClientOptions, IServiceProvider> configure)
        {
            if (builder is null)
                throw new ArgumentNullException(nameof(builder));

            // The IServiceProvider argument is resolved from the container when the options are
            // built, so the delegate can read other registered services.
            builder.Services.AddOptions<SysLogClientOptions>().Configure(configure);

            builder.AddSysLogInHttpContext();

            return builder;
        }

        public static ILoggingBuilder AddSysLogInHttpContext(this ILoggingBuilder builder, Action<SysLogClientOptions, IServiceProvider> configureClient, Action<SysLogLoggerOptions, IServiceProvider> configureLogger)
        {
            if (builder is null)
                throw new ArgumentNullException(nameof(builder));

            builder.Services.AddOptions<SysLogClientOptions>().Configure(configureClient);
            builder.Services.AddOptions<SysLogLoggerOptions>().Configure(configureLogger);

            builder.AddSysLogInHttpContext();

            return builder;
        }
    }
}
