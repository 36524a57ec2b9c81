/*
 * Tests how an authorization context travels in the "authorizationcontext" header: set on an
 * outgoing HttpRequestMessage, then read back from an incoming HttpContext request. The tests also
 * check how JSON values become strings, that numbers do not depend on the culture, and that
 * refreshing user claims signs in again with a cookie.
 */
using System.Globalization;
using System.Security.Claims;
using Cosmos.AspNetCore.Http;
using Cosmos.Authorization;
using Cosmos.Http;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace BackEnd.Tests.Cosmos;

public class AuthorizationContextTests
{
    [Fact]
    public void Context_set_on_an_outgoing_request_is_read_back_by_the_receiver()
    {
        var sent = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/");
        // The value "admin & co" checks that spaces and '&' survive the header encoding.
        sent.SetAuthorizationContext(new AuthorizationContext { [AuthorizationContextKeys.Product] = "tss", ["Role"] = "admin & co" });

        var received = new DefaultHttpContext();
        // Copies the single header value into an incoming request, as the receiver would see it.
        received.Request.Headers["authorizationcontext"] = sent.Headers.GetValues("authorizationcontext").Single();
        var context = received.GetAuthorizationContext();

        Assert.Equal("tss", context["PRODUCT"]);
        Assert.Equal("admin & co", context[AuthorizationContextKeys.Role]);
        Assert.Equal("tss", sent.GetAuthorizationContext()[AuthorizationContextKeys.Product]);
    }

    [Fact]
    public void Empty_context_removes_the_header_and_reads_back_empty()
    {
        var sent = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/");
        sent.SetAuthorizationContext(new AuthorizationContext { ["product"] = "tss" });
        // Setting Empty after a real value must remove the header rather than leave an empty one.
        sent.SetAuthorizationContext(AuthorizationContext.Empty);

        Assert.False(sent.Headers.Contains("authorizationcontext"));
        // A request without the header reads back as an empty context, not null.
        Assert.Empty(new DefaultHttpContext().Request.GetAuthorizationContext());
    }

    [Fact]
    public void Json_numbers_booleans_and_nulls_become_strings()
    {
        // 42 becomes "42", 1.5 becomes "1.5", true becomes "True" and JSON null stays a null
        // value.
        var context = new AuthorizationContext("{\"a\":42,\"b\":1.5,\"c\":true,\"d\":null}");

        Assert.Equal(new[] { "42", "1.5", "True", null }, new[] { context["a"], context["b"], context["c"], context["d"] });
    }

    [Fact]
    public void Negative_whole_numbers_keep_the_plain_minus_in_every_culture()
    {
        // sv-SE is a culture whose negative sign can differ from the ASCII hyphen-minus. The
        // parsed "-42" must still keep the plain minus.
        CultureInfo.CurrentCulture = new CultureInfo("sv-SE");

        Assert.Equal("-42", new AuthorizationContext("{\"a\":-42}")["a"]);
    }

    [Fact]
    public async Task Refresh_user_claims_signs_in_again_with_the_new_claims()
    {
        var services = new ServiceCollection().AddLogging();
        // Registers cookie authentication as the default scheme, which the refresh signs in with.
        services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie();
        var context = new DefaultHttpContext { RequestServices = services.BuildServiceProvider() };
        context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "old")], "Cookies"));

        await context.RefreshUserClaimsAsync([new Claim(ClaimTypes.Name, "alice"), new Claim(ClaimTypes.Role, "admin")]);

        Assert.Equal("alice", context.User.Identity!.Name);
        Assert.True(context.User.IsInRole("admin"));
        // The new sign-in must write the authentication cookie to the response.
        Assert.Contains(".AspNetCore.Cookies=", context.Response.Headers.SetCookie.ToString());
    }
}
