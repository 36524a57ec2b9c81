/*
 * Drives the operational HTTP API end to end on an OperationalHost. SysLog items are captured in
 * _logged, and cache-reset events are recorded in _resets. The tests cover the cache-reset
 * endpoints, how the diagnostics mode selects health checks by tag, and how install results and
 * failures are returned and logged. Each assertion reads the two queues after the HTTP response
 * returns.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Velletec.Deployment.Operational.Api.Installation;
using Velletec.Deployment.Operational.Api.Installation.Models;
using Velletec.SysLog.Client;
using Velletec.SysLog.Client.Options;

namespace BackEnd.Tests.Operational;

[Collection("stubs")]
public class OperationalApiTests(StubsFixture f)
{
    private const string Api = "/api/v1/operational/";

    /// <summary>
    /// xUnit creates a new test-class instance for each test, so both queues start empty in every
    /// test.
    /// </summary>
    private readonly ConcurrentQueue<ISysLoggerItem> _logged = new();
    private readonly ConcurrentQueue<string> _resets = new();

    private Task<OperationalHost> StartAsync(Action<IServiceCollection>? services = null) =>
        OperationalHost.StartAsync(f.MetaServiceUri, builder =>
        {
            // Logging is synchronous to a custom target that queues each item. The tests read
            // _logged right after the response, so the items must already be written by then.
            builder.Services.AddSysLog(o => o.WriteSynchronous().Targets(SysLoggerTarget.Custom).Custom((items, _) =>
            {
                foreach (var item in items) _logged.Enqueue(item);
                return Task.CompletedTask;
            }));
            builder.Services.AddOperationalApi();
            // The test's own registrations run after AddOperationalApi.
            services?.Invoke(builder.Services);
        }, app => app.MapControllers(), o =>
        {
            // A full reset records "*", while a domain reset records its ids joined by commas, for
            // example "1001".
            o.Events.Reset.OnResetConfigurationManager = _ => { _resets.Enqueue("*"); return Task.CompletedTask; };
            o.Events.Reset.OnResetConfigurationManagerForDomain = c => { _resets.Enqueue(string.Join(",", c.DomainIds)); return Task.CompletedTask; };
        });

    private static async Task<JsonElement> JsonAsync(HttpResponseMessage response)
    {
        // The response body is the assertion message, so a failing status shows what the API
        // returned.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    private static IEnumerable<string> StepNames(JsonElement result) =>
        result.GetProperty("steps").EnumerateArray().Select(s => s.GetProperty("name").GetString()!);

    [Fact]
    public async Task DeleteCachedConfigurations_ResetsTheCache_AndApplicationInformationsReportsTheKey()
    {
        await using var host = await StartAsync();

        // The domain reset runs before the full reset, which gives the recorded order "1001" then
        // "*".
        var domainReset = await JsonAsync(await host.Client.DeleteAsync(Api + "cached-configurations?domain=1001"));
        var fullReset = await JsonAsync(await host.Client.DeleteAsync(Api + "cached-configurations"));
        var information = await JsonAsync(await host.Client.GetAsync(Api + "application-informations"));

        Assert.True(domainReset.GetProperty("succeeded").GetBoolean());
        Assert.True(fullReset.GetProperty("succeeded").GetBoolean());
        Assert.Equal(["1001", "*"], _resets);
        // ApplicationKey is the only app setting reported, the one OperationalHost sets to
        // "BackEnd.Tests".
        var setting = Assert.Single(information.GetProperty("appSettings").EnumerateArray());
        Assert.Equal("ApplicationKey", setting.GetProperty("key").GetString());
        Assert.Equal("BackEnd.Tests", setting.GetProperty("value").GetString());
    }

    [Fact]
    public async Task Diagnostics_RunTheHealthChecksOfTheMode_PerDomainAndForAllDomains()
    {
        // Three checks are registered: one tagged infrastructure, one tagged application and
        // unhealthy, and one untagged.
        await using var host = await StartAsync(services => services.AddHealthChecks()
            .AddCheck("database", () => HealthCheckResult.Healthy(), ["infrastructure"])
            .AddCheck("orders", () => HealthCheckResult.Unhealthy("orders down"), ["application"])
            .AddCheck("untagged", () => HealthCheckResult.Healthy()));

        var ping = await JsonAsync(await host.Client.GetAsync(Api + "diagnostics?mode=Ping"));
        var install = await JsonAsync(await host.Client.GetAsync(Api + "diagnostics?mode=Install"));
        var application = await JsonAsync(await host.Client.GetAsync(Api + "diagnostics"));
        var domain = await JsonAsync(await host.Client.GetAsync(Api + "diagnostics?domain=1001&mode=infrastructure"));
        var all = await JsonAsync(await host.Client.GetAsync(Api + "diagnostics?domain=AllDomains&mode=infrastructure"));

        // Ping runs no checks, and Install runs the infrastructure check plus the untagged one.
        Assert.Empty(StepNames(ping));
        Assert.Equal(["database", "untagged"], StepNames(install));
        Assert.True(install.GetProperty("isOperational").GetBoolean());
        // With no mode, the application check and the untagged one run, and the unhealthy "orders"
        // makes isOperational false.
        Assert.Equal(["orders", "untagged"], StepNames(application));
        Assert.False(application.GetProperty("isOperational").GetBoolean());
        // With a domain, a heading step for that domain comes before its checks. AllDomains adds
        // one heading for each domain.
        Assert.Equal(["Diagnostics for domain 1001", "database", "untagged"], StepNames(domain));
        Assert.Contains("Diagnostics for domain 1001", StepNames(all));
        Assert.Contains("Diagnostics for domain 1002", StepNames(all));
    }

    [Fact]
    public async Task Install_ResetsTheCache_RunsTheCommand_AndLogsTheFailedStepWithItsCorrelationId()
    {
        await using var host = await StartAsync(services => services.AddSingleton<IPerformInstallationCommand>(new FailingInstallation(throws: false)));

        // tables is "orders", so the command names its second step "Create orders".
        var result = await JsonAsync(await host.Client.PostAsJsonAsync(Api + "install?domain=1001", new { values = new { tables = "orders" } }));

        var main = result.GetProperty("mainStep");
        Assert.Equal((int)InstallationState.Failed, main.GetProperty("state").GetInt32());
        // Index 1 is the failed step, after "Create schema" at index 0.
        var failed = main.GetProperty("steps")[1];
        Assert.Equal("Create orders", failed.GetProperty("name").GetString());
        // Exactly one entry is logged, for the failed step, and its correlation id ties the
        // response to the log entry.
        var entry = Assert.Single(_logged);
        Assert.Equal(entry.CorrelationId, failed.GetProperty("correlationId").GetString());
        Assert.Equal("Create orders", entry.Context["StepName"]);
        Assert.Equal("1001", entry.DomainId);
        // First is used rather than Single because later timer resets may add more entries.
        Assert.Equal("*", _resets.First()); // before the command; the client's own timer may reset later
    }

    [Fact]
    public async Task Install_TurnsAThrowingCommandIntoAFailedStep_LoggedWithItsCorrelationId()
    {
        await using var host = await StartAsync(services => services.AddSingleton<IPerformInstallationCommand>(new FailingInstallation(throws: true)));

        // No domain and no body are sent, since the command throws before it reads its parameters.
        var result = await JsonAsync(await host.Client.PostAsync(Api + "install", null));

        var main = result.GetProperty("mainStep");
        // The thrown IOException becomes the main step, carrying its message and a logged
        // correlation id.
        Assert.Equal("Unhandled exception", main.GetProperty("name").GetString());
        Assert.Equal("disk full", main.GetProperty("message").GetString());
        Assert.Equal(Assert.Single(_logged).CorrelationId, main.GetProperty("correlationId").GetString());
    }

    /// <summary>
    /// Either throws "disk full" or returns an "Install" step whose second child step failed with
    /// "no rights".
    /// </summary>
    private sealed class FailingInstallation(bool throws) : IPerformInstallationCommand
    {
        public Task<InstallationResult> ExecuteAsync(InstallationParameters parameters, string? domainId = null,
            CancellationToken cancellationToken = default)
        {
            if (throws) throw new IOException("disk full");
            return Task.FromResult(new InstallationResult(new InstallationStepBuilder("Install")
                .AddStep(new InstallationStepBuilder("Create schema").Succeeded())
                .AddStep(new InstallationStepBuilder("Create " + parameters.Values["tables"]).WithMessage("no rights").Failed())));
        }
    }
}
