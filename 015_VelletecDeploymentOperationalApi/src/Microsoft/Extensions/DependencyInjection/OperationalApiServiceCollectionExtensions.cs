using Microsoft.AspNetCore.Mvc;
using Velletec.Deployment.Operational.Api.Configuration;
using Velletec.Deployment.Operational.Api.Diagnostics;
using Velletec.Deployment.Operational.Api.Installation;
using Velletec.Deployment.Operational.Api.Options;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Extension methods for <see cref="IServiceCollection"/> to add Operational API services.
/// </summary>
public static class OperationalApiServiceCollectionExtensions
{
    /// <summary>
    /// Registers the Operational API crucial services in the <see cref="IServiceCollection"/> <paramref name="services"/>.
    /// </summary>
    /// <param name="services">The <see cref="IServiceCollection"/> to add the services to.</param>
    /// <returns>The <see cref="IServiceCollection"/> so that additional calls can be chained.</returns>
    public static IServiceCollection AddOperationalApi(
        this IServiceCollection services)
    {
        // The null check comes first so a missing collection fails here rather than inside the
        // options or MVC registration calls.
        if (services == null) { throw new ArgumentNullException(nameof(services)); }

        // Registering the post-configure step is what wraps every factory in the safety, logging
        // and domain decorators; without it the options keep only what the caller set, and unset
        // factories stay null.
        services.ConfigureOptions<PostConfigureOperationalApiOptions>();

        var assembly = typeof(OperationalApiServiceCollectionExtensions).Assembly;
        // Adding this assembly as an application part is what lets MVC discover the controllers
        // compiled into it; AddMvcCore alone would not find them.
        services.AddMvcCore().AddApplicationPart(assembly);

        return services;
    }
    
    /// <summary>
    /// Registers the Operational API crucial services into the <see cref="IServiceCollection"/> <paramref name="services"/> with
    /// the specified configuration options.
    /// </summary>
    /// <param name="services">The <see cref="IServiceCollection"/> to add the services to.</param>
    /// <param name="configure">The configure action to customize the Operational API.</param>
    /// <returns>The <see cref="IServiceCollection"/> so that additional calls can be chained.</returns>
    public static IServiceCollection AddOperationalApi(
        this IServiceCollection services, Action<OperationalApiOptions> configure)
    {
        if (configure == null) { throw new ArgumentNullException(nameof(configure)); }

        // The caller's action is registered before the shared services, but order does not matter
        // here because post-configure always runs after every configure action.
        services.Configure(configure);
        services.AddOperationalApi();
        return services;
    }
    
    /// <summary>
    /// Registers the Operational API crucial services into the <see cref="IServiceCollection"/> <paramref name="services"/> with
    /// the specified configuration options and support for dependency injection in the actions used for configuration.
    /// </summary>
    /// <param name="services">The <see cref="IServiceCollection"/> to add the services to.</param>
    /// <param name="configure">The configure action to customize the Operational API.</param>
    /// <returns>The <see cref="IServiceCollection"/> so that additional calls can be chained.</returns>
    public static IServiceCollection AddOperationalApi(
        this IServiceCollection services, Action<OperationalApiOptions, IServiceProvider> configure)
    {
        if (configure == null) { throw new ArgumentNullException(nameof(configure)); }

        // This overload lets the configure action resolve services from the container, which the
        // plain Configure overload cannot do.
        services.AddOptions<OperationalApiOptions>().Configure(configure);
        services.AddOperationalApi();
        return services;
    }
}
