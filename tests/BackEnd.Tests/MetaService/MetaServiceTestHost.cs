using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client.Options;

namespace BackEnd.Tests.MetaService;

/// <summary>Builds services the way a user does: configuration keys + services.AddMetaService(...).</summary>
internal static class MetaServiceTestHost
{
    public static ServiceProvider Create(IDictionary<string, string?> settings, Action<MetaServiceClientOptions>? configure = null)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddMetaService(options =>
        {
            // Unknown domains are looked up again at once instead of after the 5 s throttle.
            options.Cache.CacheMissThrottleDelay = TimeSpan.Zero;
            configure?.Invoke(options);
        });
        return services.BuildServiceProvider();
    }

    public static ServiceProvider Create(StubsFixture f, Action<MetaServiceClientOptions>? configure = null) => Create(f.Settings("1001"), configure);
}
