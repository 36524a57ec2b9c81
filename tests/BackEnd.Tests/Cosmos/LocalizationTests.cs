/*
 * Starts a test host whose pipeline signs a request in from a "?user=" query value, resolves the
 * configuration domain and then runs UseLocalization for the given application type. Its one
 * endpoint replies with the current culture, the current UI culture and the domain's default
 * culture, joined by "|". GetAsync sends a GET with an optional UI-culture header and cookie, then
 * splits that reply, so each test reads index 0, 1 or 2. The Api test checks the order of
 * precedence among query, header and cookie. The Web test checks that a chosen UI culture is kept
 * in a cookie and per user.
 */
using System.Globalization;
using System.Security.Claims;
using Cosmos.AspNetCore.Builder;
using Cosmos.AspNetCore.Localization;
using BackEnd.Tests.Runtime;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client.Abstractions;

namespace BackEnd.Tests.Cosmos;

/// <summary>UseLocalization in a <see cref="RuntimeHost"/> app.</summary>
[Collection("stubs")]
public class LocalizationTests(StubsFixture stubs)
{
    /// <summary>
    /// Each call builds its own host. The sign-in middleware is registered before the domain and
    /// localization middleware so the user is already set when they run.
    /// </summary>
    private Task<RuntimeHost> StartAsync(ApplicationType type) =>
        RuntimeHost.StartAsync(stubs, b => b.Services.AddMetaServiceInHttpContext(), app =>
        {
            // Stands in for authentication: "?user=" signs the request in as that user.
            app.Use((context, next) =>
            {
                // Without a "user" query value the request stays anonymous.
                if (context.Request.Query.TryGetValue("user", out var user))
                    context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, user.ToString())], "test"));
                return next(context);
            });
            app.UseConfigurationDomain();
            app.UseLocalization(type);
            app.MapGet("/", (IConfigurationDomainProvider domains) =>
                $"{CultureInfo.CurrentCulture.Name}|{CultureInfo.CurrentUICulture.Name}|{domains.Get().DefaultCulture.Name}");
        });

    private static async Task<string[]> GetAsync(HttpClient client, string uri, string? header = null, string? cookie = null)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, uri);
        if (header != null) request.Headers.Add("X-API-UICulture", header);
        if (cookie != null) request.Headers.Add("Cookie", cookie);
        using var response = await client.SendAsync(request);
        // Any non-success status throws here and fails the test.
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadAsStringAsync()).Split('|');
    }

    [Fact]
    public async Task Api_takes_the_ui_culture_from_the_query_or_header_and_the_culture_from_the_domain()
    {
        await using var host = await StartAsync(ApplicationType.Api);
        var client = host.Client;

        // The query value wins over the header, so the reply is fi-FI|sv-SE|fi-FI: the culture
        // comes from domain 1001 and the UI culture from the query.
        var query = await GetAsync(client, "/?domain=1001&uiculture=sv-SE", header: "de-DE");
        var header = await GetAsync(client, "/?domain=1001", header: "de-DE");
        // For an API the UI-culture cookie is not read, so the domain's culture is used.
        var cookieIgnored = await GetAsync(client, "/?domain=1001", cookie: "UICulture=de-DE");
        // %21%21 decodes to "!!", which is not a culture name, so the UI culture falls back to the
        // domain's.
        var invalid = await GetAsync(client, "/?domain=1001&uiculture=%21%21");

        Assert.Equal(["fi-FI", "sv-SE", "fi-FI"], query);
        Assert.Equal("de-DE", header[1]);
        Assert.Equal("fi-FI", cookieIgnored[1]);
        Assert.Equal("fi-FI", invalid[1]);
    }

    [Fact]
    public async Task Web_remembers_the_choice_in_the_cookie_and_the_user_configuration()
    {
        await using var host = await StartAsync(ApplicationType.Web);
        var client = host.Client;
        // A fresh user name on each run keeps a setting stored by an earlier run from affecting
        // this one.
        var user = "loc-" + Guid.NewGuid().ToString("N");

        using var first = await client.GetAsync($"/?domain=1001&user={user}&uiculture=nb-NO");
        Assert.Contains(first.Headers.GetValues("Set-Cookie"), c => c.StartsWith("UICulture=nb-NO"));

        // With no query value, the choice stored for this user is returned.
        Assert.Equal("nb-NO", (await GetAsync(client, $"/?domain=1001&user={user}"))[1]);
        // A cookie sent with the request takes precedence over the user's stored value.
        Assert.Equal("de-DE", (await GetAsync(client, $"/?domain=1001&user={user}", cookie: "UICulture=de-DE"))[1]);
        // Another user has no setting: the domain's culture.
        Assert.Equal("fi-FI", (await GetAsync(client, "/?domain=1001&user=someone-else"))[1]);
    }
}
