using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace BackEnd.Tests.Runtime;

/// <summary>
/// A small web app on a free 127.0.0.1 port whose meta service is the stubs' one, so middleware is
/// tried over real HTTP; exceptions from the pipeline are answered as 500 with the exception's type name.
/// </summary>
internal sealed class RuntimeHost : IAsyncDisposable
{
    private readonly WebApplication _app;

    private RuntimeHost(WebApplication app, HttpClient client)
    {
        _app = app;
        Client = client;
    }

    public HttpClient Client { get; }

    public static async Task<RuntimeHost> StartAsync(StubsFixture stubs,
        Action<WebApplicationBuilder> services, Action<WebApplication> pipeline, string? deployRoles = null)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var settings = stubs.Settings();
        settings["DeployRoles"] = deployRoles;
        builder.Configuration.AddInMemoryCollection(settings);
        services(builder);
        var app = builder.Build();
        app.Use(async (context, next) =>
        {
            try
            {
                await next(context);
            }
            catch (Exception e)
            {
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                await context.Response.WriteAsync(e.GetType().Name);
            }
        });
        pipeline(app);
        await app.StartAsync();
        var client = new HttpClient(new HttpClientHandler { UseCookies = false }) { BaseAddress = new Uri(app.Urls.First()) };
        return new RuntimeHost(app, client);
    }

    public async ValueTask DisposeAsync()
    {
        Client.Dispose();
        await _app.DisposeAsync();
    }
}
