using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Velletec.MetaService.Client.Abstractions;
using Velletec.Runtime.Abstractions;

namespace Velletec.AspNetCore.Builder;

public static class HttpOverridesApplicationBuilderExtensions
{
    public static IApplicationBuilder UseLoadBalancerHeaders(this IApplicationBuilder builder)
    {
        if (builder == null)
        {
            throw new ArgumentNullException(nameof(builder));
        }
        
        var services = builder.ApplicationServices;
        var reader = services.GetRequiredService<IConfigurationManager>().GetSystemReader();
        var runtimeContext = services.GetRequiredService<IRuntimeInformation>().GetSecurityRuntimeContext();

        if (!UseLoadBalancerHeaders(reader, runtimeContext))
        {
            return builder;
        }

        var urlDecodeClientCertificate = UrlDecodeClientCertificate(reader, runtimeContext);
        
        var certificateForwardingOptions = new CertificateForwardingOptions
        {
            CertificateHeader = GetCertificateHeader(reader, runtimeContext),
            HeaderConverter = CreateCertificateHeaderConverter(urlDecodeClientCertificate),
        };
        
        // The certificate header, like the forwarded headers below (whose default known proxies are
        // this machine's loopback addresses), is taken only from a load balancer on this machine.
        builder.UseWhen(
            context => context.Connection.RemoteIpAddress is { } address && IPAddress.IsLoopback(address),
            loadBalancer => loadBalancer.UseMiddleware<CertificateForwardingMiddleware>(Options.Create(certificateForwardingOptions)));

        var forwardedHeadersOptions = new ForwardedHeadersOptions
        {
            ForwardedHeaders = ForwardedHeaders.All,
        };
        builder.UseForwardedHeaders(forwardedHeadersOptions);

        return builder;
    }

    private static readonly Regex CertificateRegex = new Regex(
        "-----BEGIN CERTIFICATE-----(.*)-----END CERTIFICATE-----",
        RegexOptions.Singleline | RegexOptions.IgnoreCase);

    private static Func<string, X509Certificate2> CreateCertificateHeaderConverter(bool urlDecodeClientCertificate)
    {
        return headerValue =>
        {
            if (urlDecodeClientCertificate)
            {
                headerValue = HttpUtility.UrlDecode(headerValue);
            }
            
            var match = CertificateRegex.Match(headerValue);

            if (match.Success)
            {
                headerValue = match.Groups[1].Value;
            }

            return new X509Certificate2(Convert.FromBase64String(headerValue));
        };
    }

    private static string GetCertificateHeader(ISimpleConfigurationReader reader, RuntimeContext runtimeContext)
    {
        reader.TryGetString($"Common.Web.RuntimeContext.{runtimeContext}.ClientCertificateHeader", out var certificateHeader);

        if (string.IsNullOrEmpty(certificateHeader))
        {
            certificateHeader = "X-SSL-Certificate";
        }

        return certificateHeader;
    }

    private static bool UrlDecodeClientCertificate(ISimpleConfigurationReader reader, RuntimeContext runtimeContext)
    {
        reader.TryGetBool($"Common.Web.RuntimeContext.{runtimeContext}.UrlDecodeClientCertificate", out var urlDecode);
        return urlDecode;
    }
    
    private static bool UseLoadBalancerHeaders(ISimpleConfigurationReader reader, RuntimeContext runtimeContext)
    {
        reader.TryGetBool($"Common.Web.RuntimeContext.{runtimeContext}.UseLoadBalancerHeaders", out var useLoadBalancerHeaders);
        return useLoadBalancerHeaders;
    }
}
