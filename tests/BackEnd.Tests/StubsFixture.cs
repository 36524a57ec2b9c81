using Microsoft.Extensions.Configuration;
using Stubs;

namespace BackEnd.Tests;

/// <summary>Starts the stubs in-process on free 127.0.0.1 ports, once for all tests of the "stubs" collection.</summary>
public sealed class StubsFixture : IAsyncLifetime
{
    private StubServer? _server;

    public StubServer Server => _server ?? throw new InvalidOperationException("Stubs not started.");

    /// <summary>e.g. http://127.0.0.1:54321 (no trailing slash).</summary>
    public string BaseAddress => Server.BaseAddress;

    public string MetaServiceUri => BaseAddress + "/meta/";

    public int CachePort => Server.CachePort;

    public string HttpsBaseAddress => Server.HttpsBaseAddress;

    /// <summary>The configuration keys of an application of these tests: its ApplicationKey, the stubs' meta service and (when given) its DomainId.</summary>
    public Dictionary<string, string?> Settings(string? domainId = null)
    {
        var settings = new Dictionary<string, string?> { ["ApplicationKey"] = "BackEnd.Tests", ["MetaServiceUri"] = MetaServiceUri };
        if (domainId != null) settings["DomainId"] = domainId;
        return settings;
    }

    /// <summary>An IConfiguration of <see cref="Settings"/>.</summary>
    public IConfiguration Configuration(string? domainId = null) =>
        new ConfigurationBuilder().AddInMemoryCollection(Settings(domainId)).Build();

    public async Task InitializeAsync()
    {
        // the stubs' HTTPS endpoint uses the ASP.NET Core development certificate, trusted the way .NET on Linux trusts it
        using (var trust = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet", "dev-certs https --trust")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        }))
        {
            await trust!.WaitForExitAsync();
        }

        _server = await StubServer.StartAsync(0, 0);
    }

    public async Task DisposeAsync()
    {
        if (_server != null) await _server.DisposeAsync();
    }
}

[CollectionDefinition("stubs")]
public sealed class StubsCollection : ICollectionFixture<StubsFixture>
{
}
