using System;
using Velletec.MetaService.Client.Http;
using Velletec.MetaService.Client.Http.Options;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Options;

namespace Microsoft.AspNetCore.Builder
{
    public static class MetaServiceClientHttpApplicationBuilderExtensions
    {
        /// <summary>
        /// Adds <see cref="ConfigurationDomainMiddleware"/> to the request pipeline.
        /// </summary>
        /// <param name="app">
        /// An instance of <see cref="IApplicationBuilder"/>.
        /// </param>
        /// <param name="configure">
        /// A delegate used to configure <see cref="ConfigurationDomainOptions"/>.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IApplicationBuilder"/> that can be used to further
        /// configure the application.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="app"/> is <c>null</c>.
        /// -or-
        /// <paramref name="configure"/> is <c>null</c>.
        /// </exception>
        public static IApplicationBuilder UseConfigurationDomain(this IApplicationBuilder app, Action<ConfigurationDomainOptions> configure)
        {
            if (configure is null)
            {
                throw new ArgumentNullException(nameof(configure));
            }

            // A fresh options object is built and passed straight to the middleware. Any
            // ConfigurationDomainOptions registered through DI are not used by this overload.
            var options = new ConfigurationDomainOptions();

            // The delegate changes the defaults in place. Any property it leaves alone keeps its
            // default value, such as RequiresDomain being true.
            configure(options);

            return app.UseConfigurationDomain(options);
        }

        /// <summary>
        /// Adds <see cref="ConfigurationDomainMiddleware"/> to the request pipeline.
        /// </summary>
        /// <param name="app">
        /// An instance of <see cref="IApplicationBuilder"/>.
        /// </param>
        /// <param name="setDomainCookie">
        /// If <c>true</c> the middleware will write the resolved domain ID to the cookie.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IApplicationBuilder"/> that can be used to further
        /// configure the application.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="app"/> is <c>null</c>.
        /// </exception>
        public static IApplicationBuilder UseConfigurationDomain(this IApplicationBuilder app, bool setDomainCookie)
            => app.UseConfigurationDomain(new ConfigurationDomainOptions { SetDomainCookie = setDomainCookie });

        /// <summary>
        /// Adds <see cref="ConfigurationDomainMiddleware"/> to the request pipeline.
        /// </summary>
        /// <param name="app">
        /// An instance of <see cref="IApplicationBuilder"/>.
        /// </param>
        /// <param name="setDomainCookie">
        /// If <c>true</c> the middleware will write the resolved domain ID to the cookie.
        /// </param>
        /// <param name="requiresDomain">
        /// If <c>true</c> and the middleware is unable to resolve the requested domain ID
        /// then the request will fail. Otherwise, the middleware will pass the request
        /// along to the next handler.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IApplicationBuilder"/> that can be used to further
        /// configure the application.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="app"/> is <c>null</c>.
        /// </exception>
        public static IApplicationBuilder UseConfigurationDomain(this IApplicationBuilder app, bool setDomainCookie, bool requiresDomain)
            => app.UseConfigurationDomain(new ConfigurationDomainOptions
            { SetDomainCookie = setDomainCookie, RequiresDomain = requiresDomain });

        /// <summary>
        /// Adds <see cref="ConfigurationDomainMiddleware"/> to the request pipeline.
        /// </summary>
        /// <param name="app">
        /// An instance of <see cref="IApplicationBuilder"/>.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IApplicationBuilder"/> that can be used to further
        /// configure the application.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="app"/> is <c>null</c>.
        /// </exception>
        public static IApplicationBuilder UseConfigurationDomain(this IApplicationBuilder app, ConfigurationDomainOptions options = null)
        {
            if (app is null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            // Null gives all defaults, including RequiresDomain and SetDomainCookie both true.
            if (options is null)
            {
                options = new ConfigurationDomainOptions();
            }

            // Options.Create wraps this exact instance. UseMiddleware passes it as an explicit
            // constructor argument, so the middleware uses this object and not one resolved from
            // DI.
            return app.UseMiddleware<ConfigurationDomainMiddleware>(Microsoft.Extensions.Options.Options.Create(options));
        }
    }
}
