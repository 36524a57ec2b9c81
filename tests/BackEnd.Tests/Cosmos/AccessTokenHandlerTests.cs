/*
 * Tests that the access token handler on a named HttpClient sets the Authorization header. Build
 * replaces the client's primary handler with a Recorder that captures the header, so no request
 * leaves the process. When a default scheme is given, it also registers that scheme with a handler
 * whose ticket stored an access token. A token set on the accessor is expected to be sent first,
 * and the saved token is expected otherwise. With a Bearer default scheme or no authentication at
 * all, no header is expected.
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using Cosmos.Authorization;
using Cosmos.DependencyInjection;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BackEnd.Tests.Cosmos;

public class AccessTokenHandlerTests
{
    /// <summary>
    /// The primary handler. It answers each request with an empty response and records the
    /// Authorization header, which stays null when the request had none.
    /// </summary>
    private sealed class Recorder : HttpMessageHandler
    {
        public string? Authorization;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Authorization = request.Headers.Authorization?.ToString();
            return Task.FromResult(new HttpResponseMessage());
        }
    }

    /// <summary>A signed-in user whose sign-in saved an access token.</summary>
    private sealed class SavedTokenHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
    {
        /// <summary>
        /// Authentication always succeeds, with a ticket whose properties hold an access_token of
        /// "saved-token".
        /// </summary>
        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var properties = new AuthenticationProperties();
            properties.StoreTokens([new AuthenticationToken { Name = "access_token", Value = "saved-token" }]);
            var principal = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "alice")], Scheme.Name));
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, properties, Scheme.Name)));
        }
    }

    private static (ServiceProvider, Recorder) Build(string? defaultScheme)
    {
        var recorder = new Recorder();
        var services = new ServiceCollection().AddLogging();
        services.AddAccessTokenAccessor();
        // The factory gets the same Recorder instance each time, so the test can read what the
        // client sent.
        services.AddHttpClient("api").AddAccessTokenHandler().ConfigurePrimaryHttpMessageHandler(() => recorder);
        if (defaultScheme != null)
        {
            services.AddAuthentication(defaultScheme).AddScheme<AuthenticationSchemeOptions, SavedTokenHandler>(defaultScheme, null);
        }

        var provider = services.BuildServiceProvider();
        // The handler works from the current HttpContext, and setting RequestServices lets
        // authentication be resolved from that context.
        provider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { RequestServices = provider };
        return (provider, recorder);
    }

    [Fact]
    public async Task Outgoing_call_carries_the_accessor_token()
    {
        var (provider, recorder) = Build("Session");
        // The accessor's token must win over the saved token that the Session scheme would also
        // offer.
        provider.GetRequiredService<IAccessTokenAccessor>().AccessToken = "accessor-token";

        await provider.GetRequiredService<IHttpClientFactory>().CreateClient("api").GetAsync("http://127.0.0.1/");

        Assert.Equal("Bearer accessor-token", recorder.Authorization);
    }

    [Fact]
    public async Task Outgoing_call_falls_back_to_the_saved_access_token()
    {
        var (provider, recorder) = Build("Session");

        await provider.GetRequiredService<IHttpClientFactory>().CreateClient("api").GetAsync("http://127.0.0.1/");

        Assert.Equal("Bearer saved-token", recorder.Authorization);
    }

    [Fact]
    public async Task Bearer_default_scheme_or_no_authentication_sends_no_token()
    {
        // Each pass builds its own provider and recorder, so one pass cannot leak a header into
        // the next.
        foreach (var scheme in new[] { "Bearer", null })
        {
            var (provider, recorder) = Build(scheme);

            await provider.GetRequiredService<IHttpClientFactory>().CreateClient("api").GetAsync("http://127.0.0.1/");

            Assert.Null(recorder.Authorization);
        }
    }
}
