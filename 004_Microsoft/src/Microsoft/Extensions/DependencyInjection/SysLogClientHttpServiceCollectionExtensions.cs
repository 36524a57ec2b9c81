/*
 * Offers the same SysLog registration as the logging-builder extensions directly on an
 * IServiceCollection, for callers that do not go through ILoggingBuilder. The configuring
 * overloads register the caller's options delegate and then fall through to the parameterless
 * overload. As a result, the default context provider is filled in only when the delegate left it
 * unset.
 */
using Velletec.SysLog.Client.Http.Options;
using Velletec.SysLog.Client.Options;
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Extension methods to register services for DI.
    /// </summary>
    public static class SysLogClientHttpServiceCollectionExtensions
    {
        public static IServiceCollection AddSysLogInHttpContext(this IServiceCollection services)
        {
            if (services is null)
                throw new ArgumentNullException(nameof(services));

            // The request-aware provider reads the request through the accessor.
            services.AddHttpContextAccessor();
            services.ConfigureOptions<ConfigureSysLogClientOptions>();
            services.AddSysLog();

            return services;
        }

        public static IServiceCollection AddSysLogInHttpContext(this IServiceCollection services, Action<SysLogClientOptions> configure)
        {
            // A null delegate throws before anything is registered, leaving the collection
            // unchanged.
            if (configure is null)
                throw new ArgumentNullException(nameof(configure));

            services.Configure(configure);

            services.AddSysLogInHttpContext();

            return services;
        }

        public static IServiceCollection AddSysLogInHttpContext(this IServiceCollection services, Action<SysLogClientOptions, IServiceProvider> configure)
        {
            if (configure is null)
                throw new ArgumentNullException(nameof(configure));

            // The options builder resolves the IServiceProvider when the options are first
            // created.
            services.AddOptions<SysLogClientOptions>().Configure(configure);

            services.AddSysLogInHttpContext();

            return services;
        }
    }
}
