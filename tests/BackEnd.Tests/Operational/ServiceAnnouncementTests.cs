/*
 * Exercises the service-announcement middleware on a host whose configuration the tests write
 * themselves with SetAsync after startup. Each test starts a fresh host, sets a feature flag, and
 * then checks how requests are answered. Maintenance answers 503 with JSON or HTML chosen by the
 * Accept header. Relocation answers 301 only for the domain whose flag is set. The catch-all
 * endpoint answering "open" marks every request the middleware let through.
 */
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Velletec.MetaService.Client.Abstractions;

namespace BackEnd.Tests.Operational;

[Collection("stubs")]
public class ServiceAnnouncementTests(StubsFixture f)
{
    /// <summary>
    /// StartAsync: Puts UseServiceAnnouncement ahead of a catch-all GET, so a request that passes
    /// the middleware gets "open". Every test in these files that writes values with SetAsync
    /// starts its host with StartOfflineAsync.
    /// </summary>
    private Task<OperationalHost> StartAsync() =>
        OperationalHost.StartOfflineAsync(f.MetaServiceUri, _ => { }, app =>
        {
            app.UseServiceAnnouncement();
            // The "{**path}" catch-all matches every path, including the operational diagnostics
            // path used below.
            app.MapGet("/{**path}", () => "open");
        });

    /// <summary>
    /// Get: TryAddWithoutValidation sends Accept lists with several types and q-values, like the
    /// browser string below, exactly as written.
    /// </summary>
    private static HttpRequestMessage Get(string url, string accept)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.TryAddWithoutValidation("Accept", accept);
        return request;
    }

    [Fact]
    public async Task UnderMaintenance_Answers503_JsonToApiClients_HtmlToBrowsers_AndLetsOperationalPathsPass()
    {
        await using var host = await StartAsync();
        // The page is open before the flag is set, so the 503s below come from the values written
        // next.
        Assert.Equal("open", await host.Client.GetStringAsync("/page"));
        // Written under "*", the flag reaches a request that names no domain at all.
        await host.SetAsync("*", "Common.Features.System_ServiceAnnouncement_ServiceUnderMaintenance", "true");
        await host.SetAsync("*", "Common.Web.ServiceAnnouncement.ServiceMaintenanceTextSystem", "Back at noon.", ConfigurationValueType.String);

        var api = await host.Client.SendAsync(Get("/page", "application/json"));
        var browser = await host.Client.SendAsync(Get("/page", "text/html,application/xhtml+xml,*/*;q=0.8"));
        // The operational path is expected to get past the maintenance check and answer 200 from
        // the catch-all.
        var operational = await host.Client.SendAsync(Get("/api/v1/operational/diagnostics", "application/json"));

        Assert.Equal(HttpStatusCode.ServiceUnavailable, api.StatusCode);
        // The JSON error uses the PascalCase names Status, Code and Message, and Message carries
        // the configured maintenance text.
        var error = JsonDocument.Parse(await api.Content.ReadAsStringAsync()).RootElement;
        Assert.Equal(503, error.GetProperty("Status").GetInt32());
        Assert.Equal("ServiceUnavailable", error.GetProperty("Code").GetString());
        Assert.Equal("Back at noon.", error.GetProperty("Message").GetString());
        Assert.Equal(HttpStatusCode.ServiceUnavailable, browser.StatusCode);
        Assert.Equal("text/html", browser.Content.Headers.ContentType!.MediaType);
        Assert.Contains("Back at noon.", await browser.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, operational.StatusCode);
    }

    [Fact]
    public async Task DomainRelocation_Answers301_ToTheSamePathOnTheConfiguredHost()
    {
        await using var host = await StartAsync();
        // Relocation is turned on for 1002 only, so the request for 1001 below serves as the
        // control.
        await host.SetAsync("1002", "Common.Features.ServiceAnnouncement_ServiceIsRelocated", "true");
        await host.SetAsync("1002", "Common.Web.ServiceAnnouncement.ServiceRelocatedDomain", "https://new.example:8443/", ConfigurationValueType.String);

        var moved = await host.Client.SendAsync(Get("/page?domain=1002", "*/*"));
        var other = await host.Client.SendAsync(Get("/page?domain=1001", "*/*"));

        Assert.Equal(HttpStatusCode.MovedPermanently, moved.StatusCode);
        // Only scheme, host and port are replaced. "/page?domain=1002" keeps its path and query,
        // and the configured trailing slash is not doubled.
        Assert.Equal("https://new.example:8443/page?domain=1002", moved.Headers.Location!.AbsoluteUri);
        Assert.Equal("application/json", moved.Content.Headers.ContentType!.MediaType);
        Assert.Equal(HttpStatusCode.OK, other.StatusCode);
    }

    [Theory]
    [InlineData("text/html", "text/html")]
    [InlineData("*/*", "application/json")]
    [InlineData("application/json;q=0.9", "application/json")]
    public async Task ASingleAcceptValue_PicksTheWriter(string accept, string expected)
    {
        await using var host = await StartAsync();
        await host.SetAsync("*", "Common.Features.System_ServiceAnnouncement_ServiceUnderMaintenance", "true");

        var response = await host.Client.SendAsync(Get("/page", accept));

        Assert.Equal(expected, response.Content.Headers.ContentType!.MediaType);
    }
}
