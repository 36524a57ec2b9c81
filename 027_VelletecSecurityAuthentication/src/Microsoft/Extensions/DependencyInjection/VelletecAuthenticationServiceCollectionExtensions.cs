/*
 * Registers DefaultPrincipalCreator as a transient IPrincipalCreator unless one is already
 * registered, so an earlier registration wins. Returns the collection for chaining.
 */
using System;
using Microsoft.Extensions.DependencyInjection.Extensions;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection
{
    public static class VelletecAuthenticationServiceCollectionExtensions
    {
        public static IServiceCollection AddPrincipalCreator(this IServiceCollection services)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            // The creator receives the container's IServiceProvider through its constructor.
            services.TryAddTransient<Velletec.Security.Authentication.Principal.IPrincipalCreator, Velletec.Security.Authentication.Principal.DefaultPrincipalCreator>();

            return services;
        }
    }
}
