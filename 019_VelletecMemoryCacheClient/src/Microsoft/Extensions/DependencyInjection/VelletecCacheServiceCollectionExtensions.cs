using Velletec.MemoryCache.Client;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
  /// <summary>
  /// Extension methods for adding VelletecCaching related services to the DI container
  /// </summary>
  public static class VelletecCacheServiceCollectionExtensions
  {
    /// <summary>
    /// Adds a memory cache service to the specified <see cref="IServiceCollection"/>.
    /// </summary>
    /// <param name="services">The <see cref="IServiceCollection"/> to add services to.</param>
    /// <param name="setupAction">An <see cref="Action{VelletecCacheOptions}"/> to configure the provided <see cref="VelletecCacheOptions"/>.</param>
    /// <returns>
    /// The <see cref="IServiceCollection"/> so that additional calls can be chained.
    /// </returns>
    public static IServiceCollection AddVelletecCache(this IServiceCollection services, Action<VelletecCacheOptions>? setupAction = null)
    {
      if (services == null)
      {
        throw new ArgumentNullException(nameof(services));
      }

      // IOptions<VelletecCacheOptions> must resolve even without a setupAction.
      services.AddOptions();

      // Add the lowest config options to the services
      if (setupAction != null)
      {
        // Options set by setupAction are applied before any IPostConfigureOptions runs. The
        // post-configure steps below therefore see the caller's values and only fill in what is
        // still missing.
        services.Configure<VelletecCacheOptions>(setupAction);
      }

      // Manage the default configuration.
      services.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<VelletecCacheOptions>, CacheClientConfigureOptions>());

      // Manage network acquisition from configuration.
      services.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<VelletecCacheOptions>, CacheClientMetaConfigureOptions>());

      // Support for environment hosting management
      services.TryAddSingleton<IIPGlobalProperties, Velletec.MemoryCache.Client.IPGlobalProperties>();
      // TryAdd keeps any IIPGlobalProperties or IEnvironmentInfo that the application registered
      // before this call.
      services.TryAddSingleton<IEnvironmentInfo, EnvironmentInfo>();

      // Adding the VelletecCache as a service.
      services.TryAddSingleton<IVelletecCache, VelletecCacheClient>();

      // Now replace the default DistributedCache with the VelletecCache
      services.Replace(ServiceDescriptor.Singleton<IDistributedCache>(x => x.GetRequiredService<IVelletecCache>()));

      // Adding a VelletecCacheFactory for convenience. This makes is easy to create clients that are staying in-network.
      services.TryAddSingleton<IVelletecCacheFactory, VelletecCacheFactory>();

      // Repeated calls register each service only once. Every setupAction passed is still kept,
      // and they run in call order.
      return services;
    }
  }
}
