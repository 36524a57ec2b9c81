using System.Text;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Velletec.MetaService.Client.Options;
using Velletec.MemoryCache.Client;

namespace BackEnd.Tests.MemoryCache;

[Collection("stubs")]
public class CacheClientTests(StubsFixture f)
{
    public record Order(int Id, string Item);

    private ServiceProvider Tcp(string prefix, Action<VelletecCacheOptions>? more = null) =>
        new ServiceCollection().AddVelletecCache(o =>
        {
            o.EndPoints.Add("127.0.0.1", f.CachePort);
            o.KeyPrefix = prefix;
            more?.Invoke(o);
        }).BuildServiceProvider();

    private ServiceProvider FromMeta(Action<VelletecCacheOptions>? setup = null) =>
        new ServiceCollection()
            .AddMetaService(o => o.ApplicationKey("BackEnd.Tests").MetaServiceUri(f.MetaServiceUri))
            .AddVelletecCache(setup)
            .BuildServiceProvider();

    [Fact]
    public async Task Tcp_cache_sets_gets_refreshes_and_removes_bytes_and_json()
    {
        using var provider = Tcp("job1");
        var cache = provider.GetRequiredService<IDistributedCache>();
        var options = new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(1) };

        await cache.SetAsync("bytes", [1, 2, 3], options);
        Assert.Equal(new byte[] { 1, 2, 3 }, await cache.GetAsync("bytes"));
        await cache.RefreshAsync("bytes");
        cache.Remove("bytes");
        Assert.Null(cache.Get("bytes"));

        var velletec = provider.GetRequiredService<IVelletecCache>();
        velletec.Set("order", new Order(7, "pen"), options);
        Assert.Equal(new Order(7, "pen"), await velletec.GetAsync<Order>("order"));
        Assert.Equal("{\"Id\":7,\"Item\":\"pen\"}", Encoding.UTF8.GetString(velletec.Get("order")!));
    }

    [Fact]
    public async Task Tcp_cache_honours_relative_and_absolute_expiry()
    {
        using var provider = Tcp("expiry");
        var cache = provider.GetRequiredService<IVelletecCache>();
        await cache.SetStringAsync("relative", "r", new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(1) });
        await cache.SetStringAsync("absolute", "a", new DistributedCacheEntryOptions { AbsoluteExpiration = DateTimeOffset.UtcNow.AddSeconds(2) });
        await cache.SetStringAsync("default", "d");
        Assert.Equal("a", await cache.GetStringAsync("absolute"));

        await Task.Delay(2200);

        Assert.Null(await cache.GetStringAsync("relative"));
        Assert.Null(await cache.GetStringAsync("absolute"));
        Assert.Equal("d", await cache.GetStringAsync("default"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Tcp_cache_keeps_an_expiry_over_30_days_and_ends_one_under_a_second(bool sync)
    {
        using var provider = Tcp(sync ? "expirysync" : "expiryasync");
        var cache = provider.GetRequiredService<IVelletecCache>();
        var days31 = new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(31) };
        var ms500 = new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = TimeSpan.FromMilliseconds(500) };
        if (sync)
        {
            cache.SetString("long", "l", days31);
            cache.SetString("short", "s", ms500);
        }
        else
        {
            await cache.SetStringAsync("long", "l", days31);
            await cache.SetStringAsync("short", "s", ms500);
        }

        await Task.Delay(1200);

        Assert.Equal("l", await cache.GetStringAsync("long"));
        Assert.Null(await cache.GetStringAsync("short"));
    }

    [Fact]
    public async Task A_cancelled_call_ends_as_cancelled_instead_of_retrying_on_other_connections()
    {
        using var provider = Tcp("cancelled");
        var cache = provider.GetRequiredService<IVelletecCache>();

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cache.GetAsync("key", new CancellationToken(true)));
    }

    [Fact]
    public async Task List_collection_gives_the_keys_written_under_that_prefix()
    {
        using (var other = Tcp("listother"))
            await other.GetRequiredService<IVelletecCache>().SetStringAsync("c", "3");
        using var provider = Tcp("list");
        var cache = provider.GetRequiredService<IVelletecCache>();
        await cache.SetStringAsync("a", "1");
        await cache.SetStringAsync("b", "2");

        var keys = (await cache.ListCollectionAsync("list")).Select(o => o.Key).Order();

        Assert.Equal(["list_a", "list_b"], keys);
    }

    [Fact]
    public async Task Without_endpoints_they_come_from_the_meta_key_and_the_application_key_is_the_prefix()
    {
        using var provider = FromMeta();
        var options = provider.GetRequiredService<IOptions<VelletecCacheOptions>>().Value;
        var cache = provider.GetRequiredService<IVelletecCache>();

        var endPoint = Assert.Single(options.EndPoints);
        Assert.Equal(("127.0.0.1", f.CachePort), (endPoint.Host, endPoint.Port));
        Assert.Equal("BackEnd.Tests", options.KeyPrefix.Value);
        await cache.SetStringAsync("meta", "m");
        Assert.Contains("BackEnd.Tests_meta", (await cache.ListCollectionAsync("BackEnd.Tests")).Select(o => o.Key));
    }

    [Fact]
    public void A_named_network_takes_that_networks_hosts()
    {
        using var provider = FromMeta(o => o.Network = "Local");

        var endPoint = Assert.Single(provider.GetRequiredService<IOptions<VelletecCacheOptions>>().Value.EndPoints);

        Assert.Equal(("localhost", f.CachePort), (endPoint.Host, endPoint.Port));
    }

    [Fact]
    public void Endpoints_without_own_pool_settings_take_the_defaults()
    {
        var options = new ServiceCollection().AddVelletecCache(o =>
        {
            o.DefaultMaxPoolSize = 3;
            o.EndPoints.Add("127.0.0.1", f.CachePort);
            o.EndPoints.Add(new CacheEndPoint("127.0.0.1", f.CachePort) { MaxPoolSize = 5 });
        }).BuildServiceProvider().GetRequiredService<IOptions<VelletecCacheOptions>>().Value;

        Assert.Equal([(1, 3, 1000), (1, 5, 1000)], options.EndPoints.Select(e => (e.MinPoolSize, e.MaxPoolSize, e.TimeoutMs)));
        Assert.False(options.KeyPrefix.HasBeenSet);
    }

    [Fact]
    public async Task An_endpoints_own_pool_sizes_and_timeout_serve_concurrent_calls()
    {
        // With the defaults (one connection, 1 ms to lease it) most of these calls would time out.
        using var provider = Tcp("pool", o =>
        {
            o.DefaultTimeoutMs = 1;
            (o.EndPoints[0].MinPoolSize, o.EndPoints[0].MaxPoolSize, o.EndPoints[0].TimeoutMs) = (2, 5, 5000);
        });
        var cache = provider.GetRequiredService<IVelletecCache>();

        await Task.WhenAll(Enumerable.Range(0, 20).Select(i => cache.SetAsync($"k{i}", new byte[65536])));
    }

    [Fact]
    public async Task Without_any_endpoint_the_in_memory_client_serves_the_calls()
    {
        using var provider = new ServiceCollection().AddVelletecCache().BuildServiceProvider();
        var cache = provider.GetRequiredService<IVelletecCache>();

        cache.Set("order", new Order(1, "ink"));
        Assert.Equal(new Order(1, "ink"), cache.Get<Order>("order"));
        await cache.RemoveAsync("order");
        Assert.Null(await cache.GetAsync("order"));
        await Assert.ThrowsAsync<NotImplementedException>(() => cache.ListCollectionAsync("any"));
    }

    [Fact]
    public async Task In_memory_client_honours_an_absolute_expiry()
    {
        using var provider = new ServiceCollection().AddVelletecCache().BuildServiceProvider();
        var cache = provider.GetRequiredService<IDistributedCache>();
        cache.SetString("absolute", "a", new DistributedCacheEntryOptions { AbsoluteExpiration = DateTimeOffset.UtcNow.AddSeconds(2) });
        cache.SetString("relative", "r", new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(1) });
        Assert.Equal("a", cache.GetString("absolute"));

        await Task.Delay(2200);

        Assert.Null(cache.GetString("absolute"));
        Assert.Null(cache.GetString("relative"));
    }
}
