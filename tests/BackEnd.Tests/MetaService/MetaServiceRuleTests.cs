/*
 * Exercises rules and error paths of the meta service client, each test building its own service
 * provider through the statically imported Create helper. Most tests read and write domains 1001
 * and 1002 through the shared fixture's settings. The memory-source tests pass an empty settings
 * dictionary and limit the source to domain 1001. Writes go through a writer obtained from
 * IConfigurationManager; reads go through a reader for a domain. Failures surface either as a
 * thrown ConfigurationWriterException from FlushAsync or as a false flag from TryFlushAsync.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Configuration;
using Velletec.MetaService.Client.Options;
using static BackEnd.Tests.MetaService.MetaServiceTestHost;
using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;

namespace BackEnd.Tests.MetaService;

/// <summary>Rules and error paths of the meta service client.</summary>
[Collection("stubs")]
public class MetaServiceRuleTests(StubsFixture f)
{
    [Fact]
    public async Task MetaAddressKey_ResolvesToThePublicAddressValue()
    {
        using var services = Create(f);
        var reader = await services.GetRequiredService<IConfigurationManager>().GetReaderAsync("1001");

        Assert.Equal(new Uri(f.MetaServiceUri), await reader.GetUriAsync("mak://meta_service"));
        Assert.Equal(new Uri("https://example.org/x"), await reader.GetUriAsync("https://example.org/x"));
        // An unknown service key is reported through the contains flag of the returned tuple.
        Assert.False((await reader.TryGetUriAsync("mak://no_such_service")).contains);
    }

    [Fact]
    public async Task IndexKeyedList_IsReadInNumericIndexOrder()
    {
        using var services = Create(f);
        var manager = services.GetRequiredService<IConfigurationManager>();
        // Eleven values make the order matter: sorting the indexes as strings would give 1, 10,
        // 11, 2, so v10 and v11 would land after v1.
        var values = Enumerable.Range(1, 11).Select(i => $"v{i}").ToList();
        // FlushAsync is never called here, so the assertion relies on the writer's disposal at the
        // end of this block to write the values out.
        await using (var writer = await manager.GetWriterAsync("1002"))
        {
            writer.AddValues(Visibility.Visible, "Tests.Many", values, true);
        }

        Assert.Equal(values, await (await manager.GetReaderAsync("1002")).GetCollectionAsync<string>("Tests.Many"));
    }

    [Fact]
    public void ConfigurationProvider_ListsTheChildrenOfADomainSectionUnderTheTopLevelKeys()
    {
        // Only the Common and Public top-level keys are listed by the meta service configuration
        // source.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(f.Settings("1001"))
            .AddMetaService(s => { s.WithTopLevelKey("Common"); s.WithTopLevelKey("Public"); }).Build();
        using var services = new ServiceCollection().AddSingleton<IConfiguration>(configuration).AddMetaService(o => o.RemoveCache()).BuildServiceProvider();
        // The provider is initialized with the built service provider, so this can only run after
        // BuildServiceProvider and must run before any section is read.
        services.InitializeMetaServiceConfigurationProvider();

        // The settings name domain 1001, yet domain 1002's children are still reachable under its
        // Domains path.
        Assert.Contains("Greeting", configuration.GetSection("Domains:1002:Common:Test").GetChildren().Select(c => c.Key));
    }

    [Fact]
    public async Task ValueNotMatchingTheKeyType_FailsTheFlush()
    {
        using var services = Create(f);
        await using var writer = await services.GetRequiredService<IConfigurationManager>().GetWriterAsync("1002");
        // "many" does not fit the type of the Retries key, so validation fails when the value is
        // flushed, not when it is added.
        writer.AddValue("Common.Test.Retries", "many");

        var exception = await Assert.ThrowsAsync<ConfigurationWriterException>(() => writer.FlushAsync());

        Assert.Equal(ModifiedConfigurationStatus.FailedDataValidation, Assert.Single(exception.ItemResults).Status);
    }

    [Fact]
    public async Task MemorySource_RejectsASystemOnlyValueInADomain()
    {
        // An empty settings dictionary is enough, because the values come from the memory source
        // instead of a meta service address.
        using var services = Create(new Dictionary<string, string?>(), o => o.UseInUnitTesting(ConfigurationSource.Memory).MemorySourceDomains("1001"));
        await using var writer = await services.GetRequiredService<IConfigurationManager>().GetWriterAsync("1001");
        writer.AddKey("Offline.SystemOnly", ConfigurationValueType.String, BindingType.Internal, false, ValueRealm.System);
        writer.AddValue("Offline.SystemOnly", "x");

        // TryFlushAsync reports the failure through its flag, where FlushAsync would throw.
        var (success, result) = await writer.TryFlushAsync();

        Assert.False(success);
        Assert.Equal(ModifiedConfigurationStatus.Failed, Assert.Single(result.ModifiedItemResults).Status);
    }

    [Fact]
    public async Task MemorySource_FindsTheListKeyOfAPartNamedLikeN()
    {
        using var services = Create(new Dictionary<string, string?>(), o => o.UseInUnitTesting(ConfigurationSource.Memory).MemorySourceDomains("1001"));
        await using var writer = await services.GetRequiredService<IConfigurationManager>().GetWriterAsync("1001");
        // Declares a List key first, so the child key below has a list to belong to.
        writer.AddKey("Offline.List", ConfigurationValueType.List, BindingType.Domain, false, ValueRealm.Domain);
        // ".nested" must not be taken for the list part ".n".
        writer.AddKey("Offline.List.n.nested", ConfigurationValueType.String, BindingType.Domain, false, ValueRealm.Domain);

        // Success means the child key was accepted under the list key.
        var (success, _) = await writer.TryFlushAsync();

        Assert.True(success);
    }

    [Fact]
    public async Task TimerResettableManager_RefreshesTheCacheByItself()
    {
        // Interlocked is used because the reset event can run on the timer's thread, concurrently
        // with the test.
        var timerResets = 0;
        using var cached = Create(f, o =>
        {
            o.CacheResetInterval(TimeSpan.FromMilliseconds(200));
            o.Events.Reset.OnTimerResetConfigurationManager = _ => { Interlocked.Increment(ref timerResets); return Task.CompletedTask; };
        });
        // The uncached provider performs the writes, so only the cached one depends on the timer
        // to see them.
        using var direct = Create(f, o => o.RemoveCache());
        var manager = cached.GetRequiredService<IConfigurationManager>();
        await MetaServiceJobTests.WriteAsync(direct.GetRequiredService<IConfigurationManager>(), "Tests.Timer.Value", "old", "1002");
        // This first read fills the cache with "old".
        Assert.Equal("old", await (await manager.GetReaderAsync("1002")).GetStringAsync("Tests.Timer.Value"));

        await MetaServiceJobTests.WriteAsync(direct.GetRequiredService<IConfigurationManager>(), "Tests.Timer.Value", "new", "1002");
        var value = "old";
        // The loop polls up to 50 times at 100 ms, about 5 s in all, and stops once the cached
        // manager returns "new" after a timer reset.
        for (var i = 0; i < 50 && value != "new"; i++)
        {
            await Task.Delay(100);
            value = await (await manager.GetReaderAsync("1002")).GetStringAsync("Tests.Timer.Value");
        }

        Assert.Equal("new", value);
        Assert.True(timerResets > 0);
    }
}
