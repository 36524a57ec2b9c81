/*
 * Runs the optional web middleware one feature per test: compression, the AJAX redirect guard,
 * security headers, source-map protection, the dist folder, antiforgery, and the feature flags.
 * Each test builds its own host with that feature's AddX service call, its UseX pipeline call, or
 * both, followed by minimal endpoints, and then inspects the raw HTTP responses. Tests that depend
 * on per-domain values start offline and write them with SetAsync after startup. A request picks
 * its domain with the "domain" query value or the metadomain cookie. The controller at the end
 * carries the antiforgery attributes that one test drives through MVC routing.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client.Abstractions;
using WE.Flow.Html.Core.Optional.Antiforgery;
using WE.Flow.Html.Core.Optional.Helpers;
using WE.Flow.Html.Core.Optional.Middleware;
using WE.Flow.Html.Core.Optional.Middleware.CSP;
using WE.Flow.Html.Helpers;

namespace BackEnd.Tests.Operational;

/// <summary>The WE.Flow optional middleware (035), each through its own AddX/UseX.</summary>
[Collection("stubs")]
public class WebFlowTests(StubsFixture f)
{
    /// <summary>
    /// Request: Builds a request with any number of raw headers, including none.
    /// TryAddWithoutValidation lets Cookie and the custom token headers go out unparsed.
    /// </summary>
    private static HttpRequestMessage Request(HttpMethod method, string url, params (string Name, string Value)[] headers)
    {
        var request = new HttpRequestMessage(method, url);
        foreach (var (name, value) in headers) request.Headers.TryAddWithoutValidation(name, value);
        return request;
    }

    [Fact]
    public async Task StaticCompression_CompressesTheConfiguredTypes_WithBrotliOrGzip()
    {
        // "compress me " (12 characters) repeated 200 times gives a 2,400-character payload shared
        // by both routes.
        var text = string.Concat(Enumerable.Repeat("compress me ", 200));
        await using var host = await OperationalHost.StartAsync(f.MetaServiceUri,
            b => b.Services.AddStaticCompression(o => o.MimeTypes = ["application/json"]), app =>
            {
                // Compression is registered before the endpoints so both routes' responses pass
                // through it.
                app.UseStaticCompression();
                // /data answers application/json, the only type set in MimeTypes. /text answers a
                // plain string, so the two routes separate configured from unconfigured types.
                app.MapGet("/data", () => Results.Json(new { text }));
                app.MapGet("/text", () => text);
            });

        var br = await host.Client.SendAsync(Request(HttpMethod.Get, "/data", ("Accept-Encoding", "br")));
        var gzip = await host.Client.SendAsync(Request(HttpMethod.Get, "/data", ("Accept-Encoding", "gzip")));
        // Asks for brotli on the text route. The empty Content-Encoding asserted below shows that
        // types outside MimeTypes stay uncompressed even when the client accepts br.
        var plain = await host.Client.SendAsync(Request(HttpMethod.Get, "/text", ("Accept-Encoding", "br")));

        Assert.Equal("br", Assert.Single(br.Content.Headers.ContentEncoding));
        Assert.Equal("gzip", Assert.Single(gzip.Content.Headers.ContentEncoding));
        Assert.Empty(plain.Content.Headers.ContentEncoding);
    }

    [Fact]
    public async Task AjaxNoCrossDomainRedirect_Turns302Into360_OnlyWhenAsked()
    {
        await using var host = await OperationalHost.StartAsync(f.MetaServiceUri, _ => { }, app =>
        {
            // The endpoint redirects to a different host, the case this middleware intercepts.
            app.UseAjaxNoCrossDomainRedirect();
            app.MapGet("/go", () => Results.Redirect("https://elsewhere.example/"));
        });

        // The header opts this request in. The second request, sent without it, must get the
        // ordinary 302.
        var ajax = await host.Client.SendAsync(Request(HttpMethod.Get, "/go", ("ajax-no-cross-domain-redirect", "true")));
        var normal = await host.Client.SendAsync(Request(HttpMethod.Get, "/go"));

        // 360 has no HttpStatusCode member, so the status is compared as an int. The Location
        // header must be gone and the body must hold the explanatory text.
        Assert.Equal(360, (int)ajax.StatusCode);
        Assert.Null(ajax.Headers.Location);
        Assert.Equal("Would cause redirect.", await ajax.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Redirect, normal.StatusCode);
    }

    [Fact]
    public async Task SecurityHeadersForFlow_ResolveMakAddressesThroughTheMetaService()
    {
        await using var host = await OperationalHost.StartAsync(f.MetaServiceUri,
            b => b.Services.AddSecurityHeadersSuitableForFlow(o => o.AllowedUrls.Add(new CSPAllowedUrl { Target = CSPTarget.ConnectSrc, Url = "mak://meta_service" })),
            app =>
            {
                app.UseSecurityHeaders();
                app.MapGet("/", () => "page");
            });

        var response = await host.Client.GetAsync("/?domain=1001");

        var csp = string.Join(";", response.Headers.GetValues("Content-Security-Policy"));
        // The resolved address must follow 'self' inside connect-src. frame-ancestors, nosniff and
        // the referrer policy are the other headers this setup is expected to send.
        Assert.Contains($"connect-src 'self' {f.MetaServiceUri}", csp);
        Assert.Contains("frame-ancestors 'self'", csp);
        Assert.Equal("nosniff", Assert.Single(response.Headers.GetValues("X-Content-Type-Options")));
        Assert.Equal("strict-origin-when-cross-origin", Assert.Single(response.Headers.GetValues("Referrer-Policy")));
    }

    [Fact]
    public async Task SecurityHeadersForWebModule_KeepEachDomainsOwnAddress_AndAddTheDomainsOverride()
    {
        // Started offline so the per-domain addresses and the CSP override can be written after
        // startup, before any request is made.
        await using var host = await OperationalHost.StartOfflineAsync(f.MetaServiceUri,
            b => b.Services.AddSecurityHeadersSuitableForWebModule(o =>
            {
                o.AllowedUrls.Add(new CSPAllowedUrl { Target = CSPTarget.ConnectSrc, Url = "mak://api" });
                // UrlWhitelistKey names the configuration prefix for extra per-domain CSP entries.
                // The AllowedUrls.1.Target and AllowedUrls.1.Url keys written below sit under it.
                o.UrlWhitelistKey = "Common.Web.Csp";
            }),
            app =>
            {
                app.UseSecurityHeaders();
                app.MapGet("/", () => "page");
            });
        // "*" gives a system-wide address that 1001 and 1002 both override. The assertions expect
        // each domain's own value in its header, not the system one.
        await host.SetAsync("*", "Public.Address.api", "https://system.example/", ConfigurationValueType.String);
        await host.SetAsync("1001", "Public.Address.api", "https://alpha.example/", ConfigurationValueType.String);
        await host.SetAsync("1002", "Public.Address.api", "https://beta.example/", ConfigurationValueType.String);
        // Only 1002 gets an override entry, an ImgSrc target with an image host, so 1001's policy
        // must contain no img-src directive at all.
        await host.SetAsync("1002", "Common.Web.Csp.AllowedUrls.1.Target", "ImgSrc", ConfigurationValueType.String);
        await host.SetAsync("1002", "Common.Web.Csp.AllowedUrls.1.Url", "https://images.example", ConfigurationValueType.String);

        // Joins every Content-Security-Policy value, so the Contains checks hold even if the
        // policy arrives split over several header values.
        string Csp(HttpResponseMessage r) => string.Join(";", r.Headers.GetValues("Content-Security-Policy"));
        var alpha = Csp(await host.Client.GetAsync("/?domain=1001"));
        var beta = Csp(await host.Client.GetAsync("/?domain=1002"));

        Assert.Contains("connect-src 'self' https://alpha.example/", alpha);
        Assert.Contains("connect-src 'self' https://beta.example/", beta);
        Assert.Contains("img-src 'self' https://images.example", beta);
        Assert.DoesNotContain("img-src", alpha);
    }

    /// <summary>
    /// In Production a .map file is refused unless the request's domain has Flow_SourceMaps on, and
    /// only 1001 does. A .map request with no domain is refused too. Non-map files are always
    /// served, and Development serves maps even for 1002.
    /// </summary>
    [Theory]
    [InlineData("Production", "/dist/app.js.map?domain=1002", HttpStatusCode.Forbidden)]
    [InlineData("Production", "/dist/app.js.map", HttpStatusCode.Forbidden)]
    [InlineData("Production", "/dist/app.js.map?domain=1001", HttpStatusCode.OK)]
    [InlineData("Production", "/dist/app.js?domain=1002", HttpStatusCode.OK)]
    [InlineData("Development", "/dist/app.js.map?domain=1002", HttpStatusCode.OK)]
    public async Task SourceMaps_AreRefusedUnlessTheDomainsFeatureIsOn(string environment, string url, HttpStatusCode expected)
    {
        await using var host = await OperationalHost.StartOfflineAsync(f.MetaServiceUri, _ => { }, app =>
        {
            app.UseSourceMapProtection();
            // The /dist catch-all answers "content" for any file, so only the middleware can
            // produce the 403.
            app.MapGet("/dist/{**file}", () => "content");
        }, environment);
        // Only 1001 turns source maps on, which leaves 1002 and domainless requests off.
        await host.SetAsync("1001", "Common.Features.Flow_SourceMaps", "true");

        Assert.Equal(expected, (await host.Client.GetAsync(url)).StatusCode);
    }

    [Fact]
    public async Task SourceMaps_TakeTheDomainFromTheMetadomainCookieFirst()
    {
        await using var host = await OperationalHost.StartOfflineAsync(f.MetaServiceUri, _ => { }, app =>
        {
            app.UseSourceMapProtection();
            app.MapGet("/dist/{**file}", () => "content");
        });
        await host.SetAsync("1001", "Common.Features.Flow_SourceMaps", "true");

        // The cookie names 1001 while the query names 1002. The 200 answer shows the metadomain
        // cookie is preferred over the query.
        var response = await host.Client.SendAsync(Request(HttpMethod.Get, "/dist/app.js.map?domain=1002", ("Cookie", "metadomain=1001")));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task DistFolder_ServesUtf8ScriptsWithLongCaching()
    {
        // Writes a real file under the current directory's dist folder for UseDistFolder to serve.
        // CreateDirectory does nothing if the folder exists, and WriteAllTextAsync overwrites the
        // file on each run.
        var dist = Path.Combine(Directory.GetCurrentDirectory(), "dist");
        Directory.CreateDirectory(dist);
        await File.WriteAllTextAsync(Path.Combine(dist, "app.js"), "console.log('hi');");
        // No endpoints are mapped, so the request for missing.js must end in 404.
        await using var host = await OperationalHost.StartAsync(f.MetaServiceUri, _ => { }, app => app.UseDistFolder());

        var script = await host.Client.GetAsync("/dist/app.js");
        var missing = await host.Client.GetAsync("/dist/missing.js");

        Assert.Equal("console.log('hi');", await script.Content.ReadAsStringAsync());
        Assert.Equal("application/javascript; charset=utf-8", script.Content.Headers.ContentType!.ToString());
        // 7,776,000 seconds is 90 days (7,776,000 / 86,400 = 90). "immutable" is expected
        // alongside it.
        Assert.Equal("public, max-age=7776000, immutable", script.Headers.CacheControl!.ToString());
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
    }

    [Fact]
    public async Task ValidateAntiforgery_RefusesAPostWithoutTheMatchingCookieAndHeader()
    {
        // The catch-all POST answers "saved" whenever validation lets a request through.
        await using var host = await OperationalHost.StartAsync(f.MetaServiceUri, _ => { }, app =>
        {
            app.UseValidateAntiforgery();
            app.MapPost("/{**path}", () => "saved");
        });
        // A valid request carries the same token twice: in the LEGACY-TOKEN cookie and in the
        // X-LEGACY-TOKEN header.
        var pair = new[] { ("Cookie", "LEGACY-TOKEN=t0k3n"), ("X-LEGACY-TOKEN", "t0k3n") };

        var none = await host.Client.SendAsync(Request(HttpMethod.Post, "/save"));
        var mismatch = await host.Client.SendAsync(Request(HttpMethod.Post, "/save", ("Cookie", "LEGACY-TOKEN=t0k3n"), ("X-LEGACY-TOKEN", "other")));
        var matching = await host.Client.SendAsync(Request(HttpMethod.Post, "/save", pair));
        // This operational POST carries no token but is expected to answer 200, so operational
        // paths are exempt from the check.
        var operational = await host.Client.SendAsync(Request(HttpMethod.Post, "/api/v1/operational/install"));

        // A request with neither cookie nor header gets 400 with the plain text "XSRF validation
        // failed". A mismatched pair gets 400 as well.
        Assert.Equal(HttpStatusCode.BadRequest, none.StatusCode);
        Assert.Equal("XSRF validation failed", await none.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.BadRequest, mismatch.StatusCode);
        Assert.Equal("saved", await matching.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, operational.StatusCode);
    }

    [Fact]
    public async Task AntiforgeryAttributes_ValidateHeaderOrField_AndSkip()
    {
        // Only controllers are mapped. AddApplicationPart registers the test assembly so
        // AntiforgeryTestController is discovered.
        await using var host = await OperationalHost.StartAsync(f.MetaServiceUri,
            b => b.Services.AddControllers().AddApplicationPart(typeof(AntiforgeryTestController).Assembly),
            app => app.MapControllers());
        var cookie = ("Cookie", "LEGACY-TOKEN=t0k3n");
        // Form: Sends the cookie and puts the token in a form field named X-LEGACY-TOKEN instead
        // of a header, as the field-based attribute expects.
        HttpRequestMessage Form(string token) => new(HttpMethod.Post, "/antiforgery-test/form")
        {
            Headers = { { "Cookie", "LEGACY-TOKEN=t0k3n" } },
            Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["X-LEGACY-TOKEN"] = token }),
        };

        // "save" fails with only the cookie and passes with the matching header. "skip" passes
        // with nothing. "form" passes only when the field matches the cookie.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.Client.SendAsync(Request(HttpMethod.Post, "/antiforgery-test/save", cookie))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await host.Client.SendAsync(Request(HttpMethod.Post, "/antiforgery-test/save", cookie, ("X-LEGACY-TOKEN", "t0k3n")))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await host.Client.SendAsync(Request(HttpMethod.Post, "/antiforgery-test/skip"))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await host.Client.SendAsync(Form("wrong"))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await host.Client.SendAsync(Form("t0k3n"))).StatusCode);
    }

    [Fact]
    public async Task FeatureControlAndErrorDetails_ReadTheDomainsFeatureFlags()
    {
        // No endpoints are mapped. The host only supplies configuration readers and the web host
        // environment.
        await using var host = await OperationalHost.StartOfflineAsync(f.MetaServiceUri, _ => { }, _ => { });
        await host.SetAsync("1001", "Common.Features.Flow_ErrorDetails", "true");
        var environment = host.App.Services.GetRequiredService<IWebHostEnvironment>();

        // Each FeatureControlLite wraps one domain's reader, so the flag set for 1001 shows
        // through alpha and not through beta.
        var alpha = new FeatureControlLite(await host.Configuration.GetReaderAsync("1001"));
        var beta = new FeatureControlLite(await host.Configuration.GetReaderAsync("1002"));

        Assert.True(await alpha.HasFeatureAsync("Flow_ErrorDetails"));
        Assert.False(await beta.HasFeatureAsync("Flow_ErrorDetails"));
        // The two ErrorDetailsControl calls differ only in the feature control passed in, so the
        // result follows that domain's Flow_ErrorDetails flag.
        Assert.True(await new ErrorDetailsControl(environment, alpha).ShowErrorDetails());
        Assert.False(await new ErrorDetailsControl(environment, beta).ShowErrorDetails());
    }
}

/// <summary>
/// The class-level ValidateAntiforgery covers every action. Skip opts out with
/// SkipValidateAntiforgery, and Form checks the form field instead of the header.
/// </summary>
[ApiController]
[Route("antiforgery-test")]
[ValidateAntiforgery]
public class AntiforgeryTestController : ControllerBase
{
    [HttpPost("save")]
    public string Save() => "saved";

    [HttpPost("skip")]
    [SkipValidateAntiforgery]
    public string Skip() => "skipped";

    /// <summary>
    /// The token parameter binds the same field the attribute checks. The action ignores it and
    /// returns "posted".
    /// </summary>
    [HttpPost("form")]
    [ValidateAntiforgeryUsingField]
    public string Form([FromForm(Name = "X-LEGACY-TOKEN")] string? token) => "posted";
}
