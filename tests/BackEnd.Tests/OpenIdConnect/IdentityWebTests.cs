using System.Net;
using System.Text.Json;
using Cosmos.Api.Client.ResourceAgent;
using Cosmos.Authentication.OpenIdConnect;
using Cosmos.DependencyInjection;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Velletec.MetaService.Client.Configuration;

namespace BackEnd.Tests.OpenIdConnect;

/// <summary>
/// A web app on a free 127.0.0.1 port that signs users in with AddIdentityWeb against the OpenID Connect stand-in
/// (HTTPS, development certificate) and enriches them with the claims providers; "/me" answers the claims of the
/// "WESECookie" user, or challenges. The client follows redirects by hand so a test user can be picked (login_hint).
/// </summary>
[Collection("stubs")]
public class IdentityWebTests(StubsFixture f)
{
    private const string TitanKey = "backend-dev-titan-key";

    private async Task<(WebApplication App, HttpClient Client, CookieContainer Cookies)> StartAsync()
    {
        // The pass phrase the stubs' meta data encrypts the client secrets with (start.sh sets it for the host).
        Environment.SetEnvironmentVariable("VELLETEC_TITAN_KEY", Environment.GetEnvironmentVariable("VELLETEC_TITAN_KEY") ?? TitanKey);
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Configuration.AddInMemoryCollection(f.Settings()).AddMetaService();
        builder.Services.AddMetaService();
        builder.Services.AddSysLog();
        builder.Services.AddTssAuthorizationReader().AddClaimsProvider(Realm.Common);
        builder.Services.AddAuthentication().AddIdentityWeb(o =>
        {
            o.CorrelationCookie.SecurePolicy = CookieSecurePolicy.SameAsRequest;
            o.NonceCookie.SecurePolicy = CookieSecurePolicy.SameAsRequest;
        });
        var app = builder.Build();
        app.Services.InitializeMetaServiceConfigurationProvider();
        app.UseAuthentication();
        app.MapGet("/me", async (HttpContext context) =>
        {
            var result = await context.AuthenticateAsync(CosmosOpenIdConnectAuthenticationDefaults.CookieAuthenticationScheme);
            if (!result.Succeeded)
            {
                await context.ChallengeAsync(OpenIdConnectDefaults.AuthenticationScheme, new AuthenticationProperties { RedirectUri = "/me" });
                return;
            }
            await context.Response.WriteAsJsonAsync(result.Principal!.Claims.GroupBy(c => c.Type).Select(g => new[] { g.Key, g.First().Value }));
        });
        await app.StartAsync();
        var cookies = new CookieContainer();
        var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false })
        {
            BaseAddress = new Uri(app.Urls.First()),
        };
        return (app, client, cookies);
    }

    /// <summary>/me?domain= -> the stand-in's authorize (as <paramref name="user"/>) -> /signin-oidc -> /me.</summary>
    private static async Task<(Uri Authorize, HttpResponseMessage Me)> SignInAsync(HttpClient client, string user)
    {
        var challenge = await client.GetAsync("/me?domain=1001");
        Assert.Equal(HttpStatusCode.Redirect, challenge.StatusCode);
        var authorize = challenge.Headers.Location!;
        var callback = await client.GetAsync(new Uri(authorize + "&login_hint=" + user));
        var signedIn = await client.GetAsync(callback.Headers.Location);
        Assert.Equal(HttpStatusCode.Redirect, signedIn.StatusCode);
        return (authorize, await client.GetAsync(signedIn.Headers.Location));
    }

    private static async Task<Dictionary<string, string>> ClaimsAsync(HttpResponseMessage response) =>
        JsonSerializer.Deserialize<string[][]>(await response.Content.ReadAsStringAsync())!.ToDictionary(c => c[0], c => c[1]);

    private static bool SetsCookie(HttpResponseMessage response, string prefix, bool deleted = false) =>
        response.Headers.TryGetValues("Set-Cookie", out var values)
        && values.Any(v => v.StartsWith(prefix, StringComparison.Ordinal) && v.Contains("expires=Thu, 01 Jan 1970") == deleted);

    [Fact]
    public async Task A_user_signs_in_with_code_and_PKCE_gets_the_claims_providers_claims_and_an_IP_service_session()
    {
        var (app, client, _) = await StartAsync();
        await using var _app = app;

        var (authorize, me) = await SignInAsync(client, "anna");
        var claims = await ClaimsAsync(me);

        Assert.StartsWith(f.HttpsBaseAddress + "/oidc/connect/authorize", authorize.ToString());
        Assert.Contains("code_challenge_method=S256", authorize.Query);
        Assert.Contains("acr_values=tenant%3A1001", authorize.Query);
        Assert.Equal(HttpStatusCode.OK, me.StatusCode);
        // From TSS (domain 1001) through IAuthorizationClaimsProvider, on top of the access token's claims.
        Assert.Equal("HCW.Nurse", claims["http://schemas.microsoft.com/ws/2008/06/identity/claims/role"]);
        Assert.Equal("anna", claims["http://schemas.zaltaria.net/2013/03/identity/claims/tssuserid"]);
        // The IP-service session was missing at the identity provider, so it was made again.
        var identityKey = claims["http://schemas.zaltaria.net/2013/03/identity/claims/identitykey"];
        using var idp = new HttpClient();
        var exists = await idp.PostAsync($"{f.BaseAddress}/idp/REST/V1/IdentityProvider.aspx/ExistsIdentity/{identityKey}", null);
        Assert.Equal(HttpStatusCode.OK, exists.StatusCode);
        // An hour-long access token is not refreshed: the cookie stays as it is.
        Assert.False(SetsCookie(await client.GetAsync("/me"), ".AspNetCore.WESECookie"));
    }

    [Fact]
    public async Task An_access_token_with_less_than_five_minutes_left_is_refreshed_on_the_next_request()
    {
        var (app, client, _) = await StartAsync();
        await using var _app = app;
        await SignInAsync(client, "dora");

        var next = await client.GetAsync("/me");

        Assert.Equal(HttpStatusCode.OK, next.StatusCode);
        Assert.True(SetsCookie(next, ".AspNetCore.WESECookie"));
        Assert.Equal("dora", (await ClaimsAsync(next))["http://schemas.zaltaria.net/2013/03/identity/claims/tssuserid"]);
    }

    [Fact]
    public async Task A_refused_refresh_signs_the_user_out()
    {
        var (app, client, cookies) = await StartAsync();
        await using var _app = app;

        // The stand-in gives erik 2-minute access tokens whose refresh tokens are expired at once: the first request
        // after the sign-in tries a refresh, gets invalid_grant, is rejected and removes the cookie.
        var (_, me) = await SignInAsync(client, "erik");
        var after = await client.GetAsync("/me");

        Assert.Equal(HttpStatusCode.Redirect, me.StatusCode);
        Assert.DoesNotContain(cookies.GetCookies(client.BaseAddress!), c => c.Name.StartsWith(".AspNetCore.WESECookie"));
        Assert.Equal(HttpStatusCode.Redirect, after.StatusCode);
        Assert.StartsWith(f.HttpsBaseAddress + "/oidc/connect/authorize", after.Headers.Location!.ToString());
    }

    [Theory]
    [InlineData("BackEnd.Tests", true)]
    [InlineData("Other.App", false)]
    public void The_feature_flag_for_the_application_key_wins_over_the_default(string applicationKey, bool expected)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApplicationKey"] = applicationKey,
            ["MetaServiceUri"] = f.MetaServiceUri,
        }).Build();

        Assert.Equal(expected, configuration.UseIdentityWebAuthentication());
    }
}
