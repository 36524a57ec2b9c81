using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Velletec.AspNetCore.Builder;

namespace BackEnd.Tests.Runtime;

[Collection("stubs")]
public class LoadBalancerHeadersTests(StubsFixture stubs)
{
    /// <summary>
    /// The stub's meta data turns the headers on for the runtime context "lb" (with URL-encoded
    /// certificates) and leaves them off for "web". A <paramref name="sender"/> stands for a client
    /// that reaches the host directly from that address instead of through the load balancer.
    /// </summary>
    private Task<RuntimeHost> StartAsync(string deployRoles, string? sender = null) =>
        RuntimeHost.StartAsync(stubs,
            b => b.Services.AddMetaService().AddRuntimeInformation(),
            app =>
            {
                if (sender != null)
                    app.Use((context, next) => { context.Connection.RemoteIpAddress = IPAddress.Parse(sender); return next(context); });
                app.UseLoadBalancerHeaders();
                app.MapGet("/", (HttpContext context) =>
                    $"{context.Request.Scheme}|{context.Request.Host}|{context.Connection.ClientCertificate?.Subject}");
            },
            deployRoles);

    private static HttpRequestMessage Forwarded()
    {
        using var key = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=client", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var request = new HttpRequestMessage(HttpMethod.Get, "/");
        request.Headers.Add("X-Forwarded-Proto", "https");
        request.Headers.Add("X-Forwarded-Host", "backend.test");
        request.Headers.Add("X-SSL-Certificate", WebUtility.UrlEncode(certificate.ExportCertificatePem()));
        return request;
    }

    [Fact]
    public async Task UseLoadBalancerHeaders_applies_forwarded_headers_and_the_client_certificate_when_the_context_asks_for_it()
    {
        await using var host = await StartAsync("lb");

        var response = await host.Client.SendAsync(Forwarded());

        Assert.Equal("https|backend.test|CN=client", await response.Content.ReadAsStringAsync());
    }

    [Theory]
    [InlineData("web", null)]
    [InlineData("lb", "192.0.2.10")]
    public async Task Without_the_setting_for_the_runtime_context_or_from_another_sender_the_headers_are_ignored(string deployRoles, string? sender)
    {
        await using var host = await StartAsync(deployRoles, sender);

        var body = await (await host.Client.SendAsync(Forwarded())).Content.ReadAsStringAsync();

        Assert.StartsWith("http|127.0.0.1:", body);
        Assert.EndsWith("|", body);
    }
}
