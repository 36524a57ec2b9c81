/*
 * Starts a web app on a free loopback port with ApplicationKey and MetaServiceUri set and the meta
 * service client registered. Callers then add their own services and request pipeline. The
 * returned HttpClient targets the address the server actually bound. SetAsync writes values
 * through the running app's configuration manager, and DisposeAsync shuts everything down.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Options;
using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;

namespace BackEnd.Tests.Operational;

/// <summary>A web app on a free 127.0.0.1 port, set up the way a user sets one up (AddMetaService + the AddX/UseX calls under test).</summary>
internal sealed class OperationalHost : IAsyncDisposable
{
    /// <summary>
    /// Only the static start methods create instances, so App is always already running.
    /// </summary>
    private OperationalHost(WebApplication app, HttpClient client)
    {
        App = app;
        Client = client;
    }

    public WebApplication App { get; }

    public HttpClient Client { get; }

    /// <summary>
    /// Resolved from the app's services on each access.
    /// </summary>
    public IConfigurationManager Configuration => App.Services.GetRequiredService<IConfigurationManager>();

    /// <summary>Meta values from the memory source (domains 1001 and 1002) instead of the stub.</summary>
    public static void Offline(MetaServiceClientOptions o) =>
        o.UseInUnitTesting(ConfigurationSource.Memory).MemorySourceDomains("1001", "1002");

    /// <summary>Starts with <see cref="Offline"/> and the system culture the meta service always has.</summary>
    public static async Task<OperationalHost> StartOfflineAsync(string metaServiceUri, Action<WebApplicationBuilder> services,
        Action<WebApplication> pipeline, string environment = "Production")
    {
        var host = await StartAsync(metaServiceUri, services, pipeline, Offline, environment);
        // Written after start, because SetAsync needs the running app's services. Domain "*" makes
        // SetAsync choose the System realm.
        await host.SetAsync("*", "Common.Culture.DefaultCulture", "en-US", ConfigurationValueType.String);
        return host;
    }

    public static async Task<OperationalHost> StartAsync(string metaServiceUri, Action<WebApplicationBuilder> services,
        Action<WebApplication> pipeline, Action<MetaServiceClientOptions>? meta = null, string environment = "Production")
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { EnvironmentName = environment });
        // Port 0 makes the server pick a free port, whose address is read back after start.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Configuration["ApplicationKey"] = "BackEnd.Tests";
        builder.Configuration["MetaServiceUri"] = metaServiceUri;
        builder.Services.AddMetaService(o =>
        {
            // A zero throttle makes unknown domains get looked up again at once.
            o.Cache.CacheMissThrottleDelay = TimeSpan.Zero;
            // The caller's options run after the default, so they can override it.
            meta?.Invoke(o);
        });
        services(builder);
        var app = builder.Build();
        pipeline(app);
        await app.StartAsync();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        // Without automatic redirects or cookies, tests see each response exactly as the server
        // sent it.
        return new OperationalHost(app, new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { BaseAddress = new Uri(address) });
    }

    /// <summary>Writes one value (adding its key) through the client's writer.</summary>
    public async Task SetAsync(string domainId, string key, string value, ConfigurationValueType type = ConfigurationValueType.Bool)
    {
        await using var writer = await Configuration.GetWriterAsync(domainId);
        // "*" maps to ValueRealm.System, and any other domain id maps to ValueRealm.Domain.
        writer.AddKey(key, type, BindingType.Domain, false, domainId == "*" ? ValueRealm.System : ValueRealm.Domain);
        writer.AddValue(key, value);
        await writer.FlushAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // The client is disposed first, then the app is stopped before it is disposed.
        Client.Dispose();
        await App.StopAsync();
        await App.DisposeAsync();
    }
}
