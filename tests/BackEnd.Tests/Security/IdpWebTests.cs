using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Velletec.MetaService.Client.Options;
using Velletec.Runtime.Abstractions;
using Velletec.Runtime.Options;
using Velletec.Security.Authentication.IdpWeb;
using Velletec.Security.Claims;

namespace BackEnd.Tests.Security;

/// <summary>A small web app signing in through the IdP stand-in, as host/Program.cs does.</summary>
[Collection("stubs")]
public class IdpWebTests(StubsFixture f)
{
    private async Task<(WebApplication App, HttpClient Client)> StartAsync()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{Stubs.StubServer.FreePort()}");
        builder.Logging.ClearProviders();
        builder.Services
            .AddMetaService(o => o.ApplicationKey("BackEnd.Tests").MetaServiceUri(f.MetaServiceUri))
            .AddRuntimeInformation(o => o.UseInUnitTesting(RuntimeContext.Create("prod")))
            .AddAuthorization()
            .AddAuthentication(o =>
            {
                o.DefaultScheme = CookieAuthenticationDefaults.AuthenticationScheme;
                o.DefaultChallengeScheme = IdpWebDefaults.AuthenticationScheme;
            })
            .AddCookie()
            .AddIdpWeb(o =>
            {
                // Plain http here, so the correlation cookie may not be Secure-only.
                o.CorrelationCookie.SecurePolicy = CookieSecurePolicy.SameAsRequest;
                o.CorrelationCookie.SameSite = SameSiteMode.Lax;
                o.DomainId = "1001";
            });
        var app = builder.Build();
        app.UseAuthentication();
        app.UseAuthorization();
        app.MapGet("/", () => "home");
        app.MapGet("/me", (ClaimsPrincipal user) => string.Join("\n", user.Claims.Select(c => $"{c.Type}={c.Value}"))).RequireAuthorization();
        app.MapGet("/signout", async (HttpContext context) =>
        {
            await context.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            await context.SignOutAsync(IdpWebDefaults.AuthenticationScheme, new AuthenticationProperties { RedirectUri = "/" });
        });
        await app.StartAsync();

        var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() };
        return (app, new HttpClient(handler) { BaseAddress = new Uri(app.Urls.First()) });
    }

    /// <summary>Follows redirects like a browser; gives the paths passed through and the last answer.</summary>
    private static async Task<(List<string> Path, HttpResponseMessage Response)> FollowAsync(HttpClient client, string url)
    {
        var path = new List<string>();
        var uri = new Uri(client.BaseAddress!, url);
        for (var i = 0; i < 10; i++)
        {
            path.Add(uri.AbsolutePath);
            var response = await client.GetAsync(uri);
            if (response.StatusCode != HttpStatusCode.Redirect && response.StatusCode != HttpStatusCode.Found) return (path, response);
            uri = new Uri(uri, response.Headers.Location!);
        }

        throw new InvalidOperationException("Too many redirects: " + string.Join(" ", path));
    }

    [Fact]
    public async Task Sign_in_goes_through_the_portal_and_comes_back_signed_in()
    {
        var (app, client) = await StartAsync();
        await using var _ = app;

        var first = await client.GetAsync("/me?x=1");
        var (path, response) = await FollowAsync(client, "/me?x=1");
        var claims = await response.Content.ReadAsStringAsync();

        Assert.Contains("domain=1001", first.Headers.Location!.Query);
        Assert.Contains("idpTarget=", first.Headers.Location!.Query);
        Assert.Equal(["/me", "/idp/Start.aspx", "/signin-artifact", "/me"], path);
        Assert.Equal(("/me?x=1", HttpStatusCode.OK), (response.RequestMessage!.RequestUri!.PathAndQuery, response.StatusCode));
        Assert.Contains($"{VelletecClaimTypes.PersonId}=191212121212", claims);
        Assert.Contains($"{VelletecClaimTypes.DomainId}=1001", claims);
        Assert.Contains($"{VelletecClaimTypes.IdentityKey}=", claims);
    }

    [Theory]
    [InlineData("/me?domain=1002", null)]
    [InlineData("/me", "metadomain=1002")]
    public async Task The_domain_the_request_asks_for_wins_over_the_configured_one(string url, string? cookie)
    {
        var (app, client) = await StartAsync();
        await using var _ = app;
        if (cookie != null) client.DefaultRequestHeaders.Add("Cookie", cookie);

        var (_, response) = await FollowAsync(client, url);

        Assert.Contains($"{VelletecClaimTypes.DomainId}=1002", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task App_and_portal_sign_out_clear_the_session()
    {
        var (app, client) = await StartAsync();
        await using var _ = app;
        await FollowAsync(client, "/me");

        // App-initiated: Logout.aspx, back through /signout-callback-artifact, on to the page asked for.
        var (path, _) = await FollowAsync(client, "/signout");
        Assert.Equal(["/signout", "/idp/Logout.aspx", "/signout-callback-artifact", "/"], path);
        Assert.Equal(HttpStatusCode.Found, (await client.GetAsync("/me")).StatusCode);

        // Portal-initiated: ?idpaction=logout signs out locally.
        Assert.Equal(HttpStatusCode.OK, (await FollowAsync(client, "/me")).Response.StatusCode);
        await client.GetAsync("/?idpaction=logout");
        Assert.Equal(HttpStatusCode.Found, (await client.GetAsync("/me")).StatusCode);
    }

    [Fact]
    public async Task Callback_with_a_bad_state_or_artifact_fails()
    {
        var (app, client) = await StartAsync();
        await using var _ = app;

        var response = await client.GetAsync("/signin-artifact?artifact=nope&state=nope");

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
    }
}
