/*
 * Tests the configuration-domain middleware, which takes a domain id from one of several parts of
 * a request, checks it against the stubs, stores it and sets a metadomain cookie. The endpoint
 * joins four values with "|": the domain stored in HttpContext.Items, the accessor's domain, the
 * provider's domain, and a greeting read through IConfigurationReader. One string therefore shows
 * whether all of them agree. A missing or unknown domain surfaces as a 500 whose body is the
 * exception type name, unless the configured events answer the request first.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Http.Options;

namespace BackEnd.Tests.Runtime;

[Collection("stubs")]
public class ConfigurationDomainTests(StubsFixture stubs)
{
    /// <summary>
    /// The domain id the stubs know, used by every passing case.
    /// </summary>
    private const string Domain = "1001";

    /// <summary>The middleware in front of an endpoint that shows where the request's domain is seen.</summary>
    private Task<RuntimeHost> StartAsync(Action<ConfigurationDomainOptions>? configure = null) =>
        RuntimeHost.StartAsync(stubs,
            b => b.Services.AddMetaServiceInHttpContext(),
            app =>
            {
                // Stands in for authentication: "?user-domain=" becomes the user's domainid claim.
                app.Use((context, next) =>
                {
                    // This runs before UseConfigurationDomain, so the claim is in place when the
                    // domain is looked up. Requests without "user-domain" keep the default user.
                    if (context.Request.Query.TryGetValue("user-domain", out var claim))
                        context.User = new ClaimsPrincipal(new ClaimsIdentity(
                            [new Claim("http://schemas.zaltaria.net/2013/03/identity/claims/domainid", claim.ToString())], "test"));
                    return next(context);
                });
                // With configure null, Invoke is skipped and the options are left unchanged.
                app.UseConfigurationDomain(o => configure?.Invoke(o));
                app.MapGet("/", async (HttpContext context, IConfigurationDomainAccessor accessor,
                    IConfigurationDomainProvider provider, IConfigurationReader reader) =>
                {
                    // The ?. operators below turn a missing domain into an empty segment instead
                    // of throwing.
                    var item = (IConfigurationDomain?)context.Items["Velletec.Domain"];
                    var greeting = await reader.GetStringAsync("Runtime.Test.Greeting");
                    return $"{item?.DomainId}|{accessor.Domain?.DomainId}|{provider.Get().DomainId}|{greeting}";
                });
            });

    [Fact]
    public async Task The_domain_from_the_query_is_checked_stored_and_used_by_the_client_and_sets_the_cookie()
    {
        await using var host = await StartAsync();

        var response = await host.Client.GetAsync($"/?domain={Domain}");

        // All three domain segments must equal 1001. "hej" comes from the reader, which is
        // expected to read Runtime.Test.Greeting for this domain.
        Assert.Equal($"{Domain}|{Domain}|{Domain}|hej", await response.Content.ReadAsStringAsync());
        // The cookie value must be the domain followed directly by ";", before any cookie
        // attributes.
        Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith($"metadomain={Domain};"));
    }

    [Theory]
    [InlineData("claim")]
    [InlineData("jwt")]
    [InlineData("header")]
    [InlineData("cookie")]
    [InlineData("host")]
    public async Task The_domain_is_also_taken_from_the_other_places_of_a_request(string source)
    {
        await using var host = await StartAsync();
        // Only the claim case puts the domain in the query. Every other case requests "/" and
        // places the domain in one other part of the request.
        var request = new HttpRequestMessage(HttpMethod.Get, source == "claim" ? $"/?user-domain={Domain}" : "/");
        switch (source)
        {
            case "jwt":
                // The token is written without signing credentials and carries only a domain_id
                // claim, which is the value the middleware is expected to read.
                var token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: [new Claim("domain_id", Domain)]));
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                break;
            case "header":
                request.Headers.Add("X-API-Domain", Domain);
                break;
            case "cookie":
                request.Headers.Add("Cookie", $"metadomain={Domain}");
                break;
            case "host":
                // The stub's Common.Environment.DomainHostName is "backend.test".
                request.Headers.Host = $"{Domain}.backend.test";
                break;
        }

        var response = await host.Client.SendAsync(request);

        // Only the first segment, the Items entry, is checked here.
        Assert.StartsWith($"{Domain}|", await response.Content.ReadAsStringAsync());
        // A cookie that already holds the domain is not set again.
        Assert.Equal(source != "cookie", response.Headers.Contains("Set-Cookie"));
    }

    [Fact]
    public async Task A_missing_or_unknown_domain_raises_its_exception()
    {
        await using var host = await StartAsync();

        // With no domain anywhere the body is ConfigurationDomainException. An id the stubs do not
        // know gives InvalidConfigurationDomainException.
        Assert.Equal("ConfigurationDomainException", await ReadError(host, "/"));
        Assert.Equal("InvalidConfigurationDomainException", await ReadError(host, "/?domain=no-such-domain"));
    }

    [Fact]
    public async Task The_events_run_first_and_can_answer_the_request_themselves()
    {
        // Both events take over their failure case. Calling HandleResponse is expected to end the
        // request with the event's own status instead of the exception's 500.
        await using var host = await StartAsync(o =>
        {
            o.Events.OnConfigurationDomainMissing = context =>
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                context.HandleResponse();
                return Task.CompletedTask;
            };
            o.Events.OnInvalidConfigurationDomain = async context =>
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                // context.DomainId carries the rejected id, so the body reads "unknown domain
                // no-such-domain".
                await context.Response.WriteAsync($"unknown domain {context.DomainId}");
                context.HandleResponse();
            };
        });

        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client.GetAsync("/")).StatusCode);
        var unknown = await host.Client.GetAsync("/?domain=no-such-domain");
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Equal("unknown domain no-such-domain", await unknown.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// ReadError: Requires a 500 and returns its body, which in these tests is the exception type
    /// name.
    /// </summary>
    private static async Task<string> ReadError(RuntimeHost host, string uri)
    {
        var response = await host.Client.GetAsync(uri);
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }
}
