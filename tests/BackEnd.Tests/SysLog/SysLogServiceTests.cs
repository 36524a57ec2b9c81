/*
 * Sends entries through the service target to the syslog stub of the shared stubs fixture and
 * reads them back over the stub's HTTP query API. No syslog address is configured here. The stub's
 * meta service, found through the ApplicationKey and MetaServiceUri settings, supplies the address
 * along with the log level.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Stubs;
using Velletec.SysLog.Client.Abstractions;
using Velletec.SysLog.Client.Options;

namespace BackEnd.Tests.SysLog;

[Collection("stubs")]
public class SysLogServiceTests(StubsFixture f)
{
    [Fact]
    public async Task ILoggerEntriesAtTheLevelReachTheSysLogServiceAtTheMetaKey()
    {
        const string applicationKey = "SysLogTestApp";
        var services = SysLogTestServices.Services(new Dictionary<string, string?>
        {
            ["ApplicationKey"] = applicationKey,
            ["MetaServiceUri"] = f.MetaServiceUri,
        });
        services.AddMetaService();
        services.AddLogging(b => b.AddSysLog(o => o.WriteSynchronous()));
        // A random marker lets the query find this test's entries among the others the shared stub
        // holds.
        var marker = Guid.NewGuid().ToString("N");

        // Disposing the provider before the query ensures the client is done with its entries
        // before they are read back.
        using (var sp = services.BuildServiceProvider())
        {
            var logger = sp.GetRequiredService<ILogger<SysLogServiceTests>>();
            // Common.Services.SysLog.Level in the stub's meta data is 4 (Warning).
            logger.LogInformation("below the level {Marker}", marker);
            logger.LogWarning("request refused {Marker}", marker);
        }

        using var http = new HttpClient();
        var json = await http.GetStringAsync($"{f.BaseAddress}/syslog/api/syslog/v1/items?applicationKey={applicationKey}");
        var entries = JsonSerializer.Deserialize<List<SysLogStub.LogEntry>>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        var entry = Assert.Single(entries, e => e.Message!.Contains(marker));
        Assert.Equal($"request refused {marker}", entry.Message);
        Assert.Equal(4, entry.LogLevel);
        Assert.Equal(typeof(SysLogServiceTests).FullName, entry.Source);
        // Named values of the message template also reach the service as context pairs.
        Assert.Contains(entry.Context!, c => c.Key == "Marker" && c.Value == marker);
    }

    [Theory]
    [InlineData(SysLogFacility.System)]
    [InlineData(SysLogFacility.Integration)]
    [InlineData(SysLogFacility.Diagnostics)]
    [InlineData(SysLogFacility.Billing)]
    public async Task EntriesOfEveryFacilityReachTheSysLogService(SysLogFacility facility)
    {
        var services = SysLogTestServices.Services(f.Settings());
        services.AddMetaService();
        services.AddSysLog(o => o.WriteSynchronous());
        string id;

        using (var sp = services.BuildServiceProvider())
            id = sp.GetRequiredService<ISysLoggerFactory>().CreateLogger(facility, "FacilitySrc", null).LogError("facility");

        using var http = new HttpClient();
        var json = await http.GetStringAsync($"{f.BaseAddress}/syslog/api/syslog/v1/items?correlationId={id}");
        var entry = Assert.Single(JsonSerializer.Deserialize<List<SysLogStub.LogEntry>>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web))!);
        // The facility travels as its enum number.
        Assert.Equal((int)facility, entry.Facility);
    }
}
