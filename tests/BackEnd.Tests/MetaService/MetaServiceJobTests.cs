using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Configuration;
using Velletec.MetaService.Client.Options;
using static BackEnd.Tests.MetaService.MetaServiceTestHost;
using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;

namespace BackEnd.Tests.MetaService;

/// <summary>One test per meta service job, through services.AddMetaService(...) against the meta service stub.</summary>
[Collection("stubs")]
public class MetaServiceJobTests(StubsFixture f)
{
    [Fact]
    public async Task AddMetaService_TakesItsOptionsFromTheConfigurationKeys()
    {
        var settings = f.Settings("1002");
        settings["MetaServiceUri"] = f.BaseAddress;
        settings["MetaServiceBasePath"] = "meta/";
        using var services = Create(settings);

        var manager = services.GetRequiredService<IConfigurationManager>();
        Assert.Equal("BackEnd.Tests", manager.ApplicationKey);
        Assert.Equal("1002", services.GetRequiredService<IConfigurationDomainIdProvider>().Get());
        var reader = await manager.GetSystemReaderAsync();
        Assert.Equal("Back end host", await reader.GetStringAsync("BackEnd.Host.Title"));
    }

    [Fact]
    public async Task Domains_AreListedAndReadWithTheirValues()
    {
        using var services = Create(f);
        var manager = services.GetRequiredService<IConfigurationManager>();

        var domains = (await manager.ListDomainsAsync()).Select(d => d.DomainId).ToList();
        var domain = await manager.GetDomainAsync("1001");
        var (found, _) = await manager.TryGetDomainAsync("9999");

        Assert.Equal(["1001", "1002"], domains);
        Assert.Equal("cloud-alpha-1001", domain.CloudDomainId);
        Assert.Equal("fi-FI", domain.DefaultCulture.Name);
        Assert.False(found);
        await Assert.ThrowsAsync<InvalidConfigurationDomainException>(() => manager.GetDomainAsync("9999"));
    }

    [Fact]
    public async Task Items_AreReadWithDomainValuesOverSystemValues()
    {
        using var services = Create(f);
        var manager = services.GetRequiredService<IConfigurationManager>();
        var reader1001 = await manager.GetReaderAsync("1001");
        var reader1002 = await manager.GetReaderAsync("1002");

        Assert.Equal("Hello from domain 1001", (await reader1001.GetItemAsync("Common.Test.Greeting")).Value);
        Assert.Equal("Hello from the system domain", (await reader1002.GetItemAsync("Common.Test.Greeting")).Value);
        var servers = await reader1001.GetItemsAsync("Common.Test.Servers", 1, false);
        Assert.Equal(["Common.Test.Servers.1", "Common.Test.Servers.2"], servers.Select(i => i.Key));
        Assert.False((await reader1001.TryGetItemAsync("Common.Test.Missing")).contains);

        // The scoped reader reads the domain named by the "DomainId" key.
        using var scope = services.CreateScope();
        var scoped = scope.ServiceProvider.GetRequiredService<IConfigurationReader>();
        Assert.Equal("Hello from domain 1001", await scoped.GetStringAsync("Common.Test.Greeting"));
    }

    [Fact]
    public async Task TypedValuesAndCollections_AreRead()
    {
        using var services = Create(f);
        var reader = await services.GetRequiredService<IConfigurationManager>().GetReaderAsync("1002");

        var settings = await reader.GetAsync<TestSettings>("Common.Test");
        var servers = (await reader.GetCollectionAsync<TestServer>("Common.Test.Servers")).ToList();

        Assert.Equal(3, await reader.GetAsync<int>("Common.Test.Retries"));
        Assert.Equal("Hello from the system domain", settings.Text);
        Assert.True(settings.Enabled);
        Assert.Equal("untouched", settings.Ignored);
        Assert.Equal("S3CR3T", settings.Secret);
        Assert.Equal(["alpha-web", "alpha-api"], settings.Servers.Select(s => s.Name));
        Assert.Equal([8080, 8081], servers.Select(s => s.Port));
    }

    [Fact]
    public async Task ChangeSet_IsWrittenAndReadBack()
    {
        using var services = Create(f);
        var manager = services.GetRequiredService<IConfigurationManager>();

        await using (var writer = await manager.GetWriterAsync("1002"))
        {
            writer.AddKey("Tests.Write.Color", ConfigurationValueType.String, BindingType.Domain, false, ValueRealm.SystemAndDomain);
            writer.AddValue(Visibility.Visible, "Tests.Write.Color", "blue", true);
            writer.AddValue("Tests.Write.Size", "XL");
            writer.AddValues(Visibility.Visible, "Tests.Write.Server", new TestServer { Name = "w1", Port = 9 }, true);
            await writer.FlushAsync();
        }

        var reader = await manager.GetReaderAsync("1002");
        Assert.Equal("blue", await reader.GetStringAsync("Tests.Write.Color"));
        Assert.Equal("XL", await reader.GetStringAsync("Tests.Write.Size"));
        Assert.Equal(9, (await reader.GetAsync<TestServer>("Tests.Write.Server")).Port);

        await using var remover = await manager.GetWriterAsync("1002");
        remover.RemoveValue("Tests.Write.Color");
        var (success, result) = await remover.TryFlushAsync();
        Assert.True(success);
        Assert.Equal(ModifiedConfigurationStatus.Succeeded, Assert.Single(result.ModifiedItemResults).Status);
        Assert.False((await (await manager.GetReaderAsync("1002")).TryGetStringAsync("Tests.Write.Color")).contains);
    }

    [Fact]
    public async Task UserSettings_AreStoredPerUser()
    {
        using var services = Create(f);
        var manager = services.GetRequiredService<IConfigurationManager>();
        var alice = await manager.GetUserConfigurationAsync("1001", "alice");
        var bob = await manager.GetUserConfigurationAsync("1001", "bob");

        await alice.SetAsync("Theme", new TestServer { Name = "dark", Port = 14 });

        Assert.Equal(14, (await alice.GetAsync<TestServer>("Theme")).Port);
        Assert.Null(await bob.GetAsync<TestServer>("Theme"));
    }

    [Fact]
    public void ConfigurationProvider_ReadsDomainAndAddressKeysAndWritesThrough()
    {
        var settings = f.Settings("1001");
        settings["ApplicationKey"] = "BackEnd.Host";
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).AddMetaService().Build();
        var services = new ServiceCollection()
            .AddSingleton<IConfiguration>(configuration)
            .AddMetaService(o => o.RemoveCache())
            .BuildServiceProvider();
        using var _ = services;
        services.InitializeMetaServiceConfigurationProvider();

        Assert.Equal("Hello from domain 1001", configuration["Domains:1001:Common:Test:Greeting"]);
        Assert.Equal("Hello from domain 1001", configuration["Common:Test:Greeting"]);
        Assert.Equal(f.MetaServiceUri, configuration["Public:Address:meta_service"]);

        configuration["Domains:1002:Tests:Provider:Value"] = "written";
        var reader = services.GetRequiredService<IConfigurationManager>().GetReader("1002");
        Assert.Equal("written", reader.GetString("Tests.Provider.Value"));
        Assert.Equal("Back end host", configuration["Title"]);
        configuration["Title"] = "Renamed";
        Assert.Equal("Renamed", configuration["Title"]);
    }

    [Fact]
    public async Task Cache_KeepsValuesUntilReset()
    {
        var domainResets = 0;
        using var cached = Create(f, o => o.Events.Reset.OnResetConfigurationManagerForDomain = _ => { domainResets++; return Task.CompletedTask; });
        using var direct = Create(f, o => o.RemoveCache());
        var cachedManager = cached.GetRequiredService<IConfigurationManager>();
        var directManager = direct.GetRequiredService<IConfigurationManager>();

        await WriteAsync(directManager, "Tests.Cache.Value", "one");
        Assert.Equal("one", await (await cachedManager.GetReaderAsync("1001")).GetStringAsync("Tests.Cache.Value"));
        await WriteAsync(directManager, "Tests.Cache.Value", "two");
        Assert.Equal("one", await (await cachedManager.GetReaderAsync("1001")).GetStringAsync("Tests.Cache.Value"));

        cachedManager.Reset("1001");

        Assert.Equal("two", await (await cachedManager.GetReaderAsync("1001")).GetStringAsync("Tests.Cache.Value"));
        Assert.Equal(1, domainResets);
    }

    [Fact]
    public async Task OfflineSources_ServeTheMemorySourceAndTheDeveloperFile()
    {
        using var memory = Create(new Dictionary<string, string?>(), o => o.UseInUnitTesting(ConfigurationSource.Memory).MemorySourceDomains("1001"));
        var memoryManager = memory.GetRequiredService<IConfigurationManager>();
        await using (var writer = await memoryManager.GetWriterAsync("1001"))
        {
            writer.AddKey("Offline.Color", ConfigurationValueType.String, BindingType.Domain, false, ValueRealm.Domain);
            writer.AddValue(Visibility.Visible, "Offline.Color", "green", true);
            await writer.FlushAsync();
        }

        var file = Path.Combine(Path.GetTempPath(), $"meta-{Guid.NewGuid():N}.xml");
        await File.WriteAllTextAsync(file, "<MetaService><Offline><Greeting>Hello from the developer file</Greeting><Retries ValueType=\"Int\">5</Retries><Footer ValueType=\"Html\"><![CDATA[<b>Hi</b> & bye]]></Footer></Offline></MetaService>");
        using var developer = Create(new Dictionary<string, string?> { ["MetaServiceLocal"] = new Uri(file).AbsoluteUri }, o => o.UseInUnitTesting());
        var developerReader = await developer.GetRequiredService<IConfigurationManager>().GetSystemReaderAsync();

        Assert.Equal("green", await (await memoryManager.GetReaderAsync("1001")).GetStringAsync("Offline.Color"));
        Assert.Equal("Hello from the developer file", await developerReader.GetStringAsync("Offline.Greeting"));
        Assert.Equal(5, await developerReader.GetIntAsync("Offline.Retries"));
        Assert.Equal("<b>Hi</b> & bye", (await developerReader.GetItemAsync("Offline.Footer")).Value);
        File.Delete(file);
    }

    internal static async Task WriteAsync(IConfigurationManager manager, string key, string value, string domainId = "1001")
    {
        await using var writer = await manager.GetWriterAsync(domainId);
        writer.AddValue(key, value);
    }
}

public class TestSettings
{
    [ConfigurationKey("Greeting")]
    public string? Text { get; set; }

    public bool Enabled { get; set; }

    [ConfigurationIgnore]
    public string Ignored { get; set; } = "untouched";

    [ConfigurationConverter(typeof(UpperCaseConverter))]
    public string? Secret { get; set; }

    public List<TestServer> Servers { get; set; } = [];
}

public class TestServer
{
    public string? Name { get; set; }

    public int Port { get; set; }
}

public class UpperCaseConverter : ConfigurationConverter<string>
{
    protected override Task<string> ReadAsync(IConfigurationItem item) => Task.FromResult(item.Value.ToUpperInvariant());
}
