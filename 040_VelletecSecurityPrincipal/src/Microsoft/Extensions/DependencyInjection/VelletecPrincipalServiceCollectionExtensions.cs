using System;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Velletec.Security.Principal;
using Velletec.Security.Principal.Abstractions;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection
{
    public static class VelletecPrincipalServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the principal accessor of the current flow and a principal provider that reads it.
        /// TryAdd keeps registrations made earlier.
        /// </summary>
        public static IServiceCollection AddPrincipalProvider(this IServiceCollection services)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));

            services.TryAddSingleton<IPrincipalAccessor, AsyncLocalPrincipalAccessor>();
            services.TryAddSingleton<IPrincipalProvider>(x => new AccessorPrincipalProvider(x.GetService<IPrincipalAccessor>()));

            return services;
        }
    }
}
