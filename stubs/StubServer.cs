// The stand-ins for the servers that this back end talks to and that can't be had here, all in one
// small ASP.NET Core app: each server is one file (<Name>Stub.cs) under its own path prefix; the
// memory cache server listens on TCP. Their data is read from the files in data/ at start.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace Stubs;

/// <summary>The data files of the stubs, with {stubs} and {cache-port} replaced by the running addresses.</summary>
public sealed class StubData
{
    public StubData(string directory, string baseAddress, int cachePort, string httpsBaseAddress)
    {
        Directory = directory;
        BaseAddress = baseAddress;
        CachePort = cachePort;
        HttpsBaseAddress = httpsBaseAddress;
    }

    public string Directory { get; }

    /// <summary>The HTTP base address of the stubs, e.g. http://127.0.0.1:5100 (no trailing slash).</summary>
    public string BaseAddress { get; }

    public int CachePort { get; }

    /// <summary>The HTTPS base address of the stubs (the ASP.NET Core development certificate), no trailing slash.</summary>
    public string HttpsBaseAddress { get; }

    /// <summary>Reads a data file, with the placeholders replaced.</summary>
    public string Read(string fileName) =>
        File.ReadAllText(Path.Combine(Directory, fileName))
            .Replace("{stubs-https}", HttpsBaseAddress)
            .Replace("{stubs}", BaseAddress)
            .Replace("{cache-port}", CachePort.ToString());

    /// <summary>Reads a JSON data file (camelCase or PascalCase names), with the placeholders replaced.</summary>
    public T Read<T>(string fileName) where T : new() =>
        JsonSerializer.Deserialize<T>(Read(fileName), new JsonSerializerOptions(JsonSerializerDefaults.Web)) ?? new T();
}

/// <summary>Starts all stubs: HTTP on 127.0.0.1:httpPort, HTTPS on 127.0.0.1:httpsPort (the development certificate) and the cache server on 127.0.0.1:cachePort (0: a free port).</summary>
public sealed class StubServer : IAsyncDisposable
{
    private readonly CancellationTokenSource _stop = new();

    private StubServer(WebApplication app, StubData data)
    {
        App = app;
        Data = data;
    }

    public WebApplication App { get; }

    public StubData Data { get; }

    public string BaseAddress => Data.BaseAddress;

    public int CachePort => Data.CachePort;

    public string HttpsBaseAddress => Data.HttpsBaseAddress;

    public CancellationToken Stopping => _stop.Token;

    public static async Task<StubServer> StartAsync(int httpPort, int cachePort, string[]? args = null, int httpsPort = 0)
    {
        if (httpPort == 0) httpPort = FreePort();
        if (httpsPort == 0) httpsPort = FreePort();
        if (cachePort == 0) cachePort = FreePort();
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args ?? [],
            ContentRootPath = AppContext.BaseDirectory,
        });
        builder.WebHost.UseUrls($"http://127.0.0.1:{httpPort}", $"https://127.0.0.1:{httpsPort}");
        var app = builder.Build();
        var data = new StubData(Path.Combine(AppContext.BaseDirectory, "data"), $"http://127.0.0.1:{httpPort}", cachePort, $"https://127.0.0.1:{httpsPort}");
        var server = new StubServer(app, data);

        app.MapGet("/", () => "stubs");
        // one line per stand-in:
        MetaServiceStub.Map(app, data);
        TssStub.Map(app, data);
        ResourceAgentStub.Map(app, data);
        ClaimsApiStub.Map(app, data);
        IdpStub.Map(app, data);
        OidcStub.Map(app, data);
        SysLogStub.Map(app, data);

        await MemoryCacheStub.StartAsync(cachePort, server.Stopping).ConfigureAwait(false);
        await app.StartAsync().ConfigureAwait(false);
        return server;
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        await App.StopAsync().ConfigureAwait(false);
        await App.DisposeAsync().ConfigureAwait(false);
    }
}
