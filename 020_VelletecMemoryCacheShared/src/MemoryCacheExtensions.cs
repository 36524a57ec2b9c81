/*
 * Offers extension methods on an IConfiguration that read cache settings and this host's
 * certificate thumbprint from the meta service. Each call builds its own short-lived service
 * container with the configuration and meta service registrations, resolves what it needs, and
 * disposes the container before returning.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Velletec.MemoryCache.Shared.Configuration;
using Velletec.MetaService.Client.Abstractions;
using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;

namespace Velletec.MemoryCache.Shared;

public static class MemoryCacheExtensions
{
    public static CacheConfiguration GetCacheConfiguration(this IConfiguration configuration, bool requireMetaService = true)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        // The container exists only for this call, so no meta service client outlives it.
        var serviceCollection = new ServiceCollection();
        serviceCollection.AddSingleton(configuration);
        serviceCollection.AddMetaService();
        using (var serviceProvider = serviceCollection.BuildServiceProvider())
        {
            var configurationReader = serviceProvider.GetRequiredService<IConfigurationManager>().GetSystemReader();
            // Only the Get call is guarded; a failure while resolving the manager or reader above
            // still propagates even when requireMetaService is false.
            try
            {
                return configurationReader.Get<CacheConfiguration>("Common.Services.MemoryCache");
            }
            catch (Exception ex)
            {
                if (requireMetaService)
                {
                    throw new InvalidOperationException("Failed to get cache configuration from meta service", ex);
                }
                // With requireMetaService false, a failed read yields the constructor defaults,
                // such as port 11211.
                return new CacheConfiguration();
            }
        }
    }

    public static string GetCertificateThumbprint(this IConfiguration configuration)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        var serviceCollection = new ServiceCollection();
        serviceCollection.AddSingleton(configuration);
        serviceCollection.AddMetaService();
        // EnvironmentInfo is registered here because it is only needed to supply the FQDN used in
        // the lookup key.
        serviceCollection.AddTransient<IEnvironmentInfo, EnvironmentInfo>();

        using (var serviceProvider = serviceCollection.BuildServiceProvider())
        {
            var environmentInfo = serviceProvider.GetRequiredService<IEnvironmentInfo>();
            var fqdn = environmentInfo.Fqdn;
            if (string.IsNullOrWhiteSpace(fqdn))
            {
                // Without an FQDN no host-specific key can be formed, so null is returned instead
                // of querying.
                return null;
            }
            // The FQDN passes through MetaKey.ToSafeKeyPart before it is embedded as one segment
            // of the dotted configuration key below.
            var safeFqdn = MetaKey.ToSafeKeyPart(fqdn);

            var metaService = serviceProvider.GetRequiredService<IConfigurationManager>();
            return metaService.GetSystemReader().Get<string>($"ZalveraInstaller.Configuration.Hosts.{safeFqdn}.CertificateThumbprintForServices");
        }
    }
}
