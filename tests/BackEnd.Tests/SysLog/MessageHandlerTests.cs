/*
 * Tests the message handlers that add a user agent, culture headers and a configuration domain to
 * outgoing requests, and the handler that turns a failed response into an exception. Each test
 * builds a named HttpClient through IHttpClientFactory with a Recorder as its primary handler. The
 * request can then be inspected after the delegating handlers have changed it, without any network
 * traffic. The first lambda given to Client adds the handlers, and the optional second one
 * registers the services they resolve.
 */
using System.Globalization;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client.Options;
using Velletec.Http.MessageHandlers;

namespace BackEnd.Tests.SysLog;

public class MessageHandlerTests
{
    /// <summary>Answers every request with the given status and keeps the last request.</summary>
    private sealed class Recorder(HttpStatusCode status = HttpStatusCode.OK) : HttpMessageHandler
    {
        /// <summary>
        /// This is replaced on each send, so after several requests only the latest one can be
        /// checked.
        /// </summary>
        public HttpRequestMessage? Last { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Last = request;
            // The fixed body text lets the fault handler test find the response content in the
            // exception message.
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent("body text") });
        }
    }

    private static HttpClient Client(Recorder recorder, Action<IHttpClientBuilder> handlers, Action<IServiceCollection>? services = null)
    {
        var collection = new ServiceCollection();
        // The extra services are registered on the same collection before the provider is built,
        // so the handlers can resolve them.
        services?.Invoke(collection);
        // The recorder takes the place of the network handler, so the delegating handlers added
        // next run in front of it.
        var builder = collection.AddHttpClient("test").ConfigurePrimaryHttpMessageHandler(() => recorder);
        handlers(builder);
        return collection.BuildServiceProvider().GetRequiredService<IHttpClientFactory>().CreateClient("test");
    }

    [Fact]
    public async Task UserAgentHandlerSendsTheApplicationKey()
    {
        var recorder = new Recorder();
        var client = Client(recorder, b => b.AddUserAgentHandler(), s =>
        {
            // An empty configuration and a meta service in unit-testing mode supply the
            // application key, which the user agent handler sends when no agent is set.
            s.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
            s.AddMetaService(o => o.ApplicationKey("UaTestApp").UseInUnitTesting(ConfigurationSource.Empty));
        });

        await client.GetAsync("http://127.0.0.1/x");

        Assert.Equal("UaTestApp", recorder.Last!.Headers.UserAgent.ToString());

        var configured = new Recorder();
        // An explicitly set UserAgent option is sent instead, here on a client with no meta
        // service registered.
        await Client(configured, b => b.AddUserAgentHandler(o => o.UserAgent = "BackEnd/1.0")).GetAsync("http://127.0.0.1/x");
        Assert.Equal("BackEnd/1.0", configured.Last!.Headers.UserAgent.ToString());
    }

    [Fact]
    public async Task LocalizationHandlerSendsTheCultures()
    {
        var recorder = new Recorder();
        var client = Client(recorder, b => b.AddLocalizationHandler(o =>
            o.CurrentCulture = new CurrentCulture(new CultureInfo("fi-FI"), new CultureInfo("en-US"))));

        await client.GetAsync("http://127.0.0.1/x");

        // The first culture of CurrentCulture goes into X-API-Culture and the second into
        // X-API-UICulture.
        Assert.Equal("fi-FI", recorder.Last!.Headers.GetValues("X-API-Culture").Single());
        Assert.Equal("en-US", recorder.Last.Headers.GetValues("X-API-UICulture").Single());
    }

    [Fact]
    public async Task ConfigurationDomainHandlerSendsTheDomainInHeaderAndQuery()
    {
        var recorder = new Recorder();
        var client = Client(recorder, b => b.AddConfigurationDomainHandler(o => o.DomainId = "d1"));

        await client.GetAsync("http://127.0.0.1/x?a=1");

        Assert.Equal("d1", recorder.Last!.Headers.GetValues("X-API-Domain").Single());
        // The domain is appended to the existing query with '&', so the earlier parameter stays
        // first.
        Assert.Equal("?a=1&domain=d1", recorder.Last.RequestUri!.Query);
    }

    [Fact]
    public async Task ExistingValuesAreKeptWhenNotOverriding()
    {
        var recorder = new Recorder();
        var client = Client(recorder, b => b.AddConfigurationDomainHandler(o =>
        {
            o.DomainId = "d1";
            // With OverrideCurrent false, a domain header and query value already on the request
            // take precedence over the configured DomainId.
            o.OverrideCurrent = false;
        }));
        var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/x?domain=d2");
        request.Headers.Add("X-API-Domain", "d2");

        await client.SendAsync(request);

        Assert.Equal("d2", recorder.Last!.Headers.GetValues("X-API-Domain").Single());
        Assert.Equal("?domain=d2", recorder.Last.RequestUri!.Query);
    }

    [Fact]
    public async Task WithoutADomainTheRequestIsLeftAlone()
    {
        var recorder = new Recorder();
        // A null DomainId adds neither the header nor the query parameter, so the query stays
        // empty.
        var client = Client(recorder, b => b.AddConfigurationDomainHandler(o => o.DomainId = null));

        await client.GetAsync("http://127.0.0.1/x");

        Assert.False(recorder.Last!.Headers.Contains("X-API-Domain"));
        Assert.Equal(string.Empty, recorder.Last.RequestUri!.Query);
    }

    [Fact]
    public async Task EachClientsHandlersKeepTheirOwnSettings()
    {
        var services = new ServiceCollection();
        var recorders = new Dictionary<string, Recorder>();
        // There are two named clients with different domains, agents and cultures, to show that
        // options configured for one client do not leak into the other.
        var cases = new[] { ("1001", "fi-FI"), ("1002", "sv-SE") };
        foreach (var (name, culture) in cases)
        {
            recorders[name] = new Recorder();
            // Each foreach pass has its own name variable, so each lambda returns the recorder of
            // its own client.
            services.AddHttpClient(name).ConfigurePrimaryHttpMessageHandler(() => recorders[name])
                .AddConfigurationDomainHandler(o => o.DomainId = name)
                .AddUserAgentHandler(o => o.UserAgent = "ua" + name)
                .AddLocalizationHandler(o => o.CurrentCulture = new CurrentCulture(new CultureInfo(culture), new CultureInfo(culture)));
        }
        var factory = services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        // The client names are also the dictionary keys, so CreateClient is passed directly as the
        // value selector.
        var clients = recorders.Keys.ToDictionary(name => name, factory.CreateClient);

        foreach (var (name, culture) in cases)
        {
            await clients[name].GetAsync("http://127.0.0.1/x");
            var sent = recorders[name].Last!.Headers;
            Assert.Equal((name, "ua" + name, culture),
                (sent.GetValues("X-API-Domain").Single(), sent.UserAgent.ToString(), sent.GetValues("X-API-Culture").Single()));
        }
    }

    [Fact]
    public async Task ApiFaultHandlerTurnsAFailureIntoAnException()
    {
        // A 409 from the recorder must surface as HttpRequestException carrying that status and
        // the response body.
        var client = Client(new Recorder(HttpStatusCode.Conflict), b => b.AddApiFaultHandler());

        var e = await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync("http://127.0.0.1/x"));

        Assert.Equal(HttpStatusCode.Conflict, e.StatusCode);
        Assert.Contains("body text", e.Message);
    }
}
