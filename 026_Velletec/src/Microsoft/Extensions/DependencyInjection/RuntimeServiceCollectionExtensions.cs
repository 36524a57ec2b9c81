/*
 * Registers runtime-context services. The parameterless overload adds the options post-configure
 * step, registers RuntimeInformationFactory as the singleton IRuntimeInformation, and exposes the
 * options' UnitTesting object as IUnitTestingOptions. The delegate overload registers its
 * configuration first and then calls the parameterless overload.
 */
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Velletec.Runtime;
using Velletec.Runtime.Abstractions;
using Velletec.Runtime.Options;
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class RuntimeServiceCollectionExtensions
    {
        public static IServiceCollection AddRuntimeInformation(this IServiceCollection services)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            services.ConfigureOptions<PostConfigureRuntimeInformationOptions>();

            services.AddSingleton<IRuntimeInformation, RuntimeInformationFactory>();

            // Replace swaps out any earlier IUnitTestingOptions registration. The lambda reads the
            // options only at resolution, after configure delegates and the post-configure step
            // have run.
            services.Replace(ServiceDescriptor.Singleton<IUnitTestingOptions>(x => x.GetRequiredService<IOptions<RuntimeInformationOptions>>().Value.UnitTesting));

            return services;
        }

        public static IServiceCollection AddRuntimeInformation(this IServiceCollection services, Action<RuntimeInformationOptions> configure)
        {
            if (configure == null)
            {
                throw new ArgumentNullException(nameof(configure));
            }

            services.Configure(configure);

            services.AddRuntimeInformation();

            return services;
        }
    }
}
