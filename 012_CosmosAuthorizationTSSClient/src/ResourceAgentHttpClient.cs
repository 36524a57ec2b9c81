/*
 * Asks the resource agent over HTTP whether a user has any URL matching a filter in the current
 * configuration domain. The absolute request URI is built from the domain's configured agent
 * address plus a relative path, so the HttpClient's own base address is not used.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cosmos.Api.Client.ResourceAgent;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Velletec.MetaService.Client.Abstractions;

namespace Cosmos.Authorization.TSS.Client;

internal class ResourceAgentHttpClient : IResourceAgentHttpClient
{
    private readonly HttpClient _httpClient;
    private readonly IConfiguration _configuration;
    private readonly IConfigurationDomainIdProvider _domainIdProvider;

    public ResourceAgentHttpClient(HttpClient httpClient, IConfiguration configuration, IConfigurationDomainIdProvider domainIdProvider)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(domainIdProvider);
        ArgumentNullException.ThrowIfNull(httpClient);
        
        _httpClient = httpClient;
        _configuration = configuration;
        _domainIdProvider = domainIdProvider;
    }

    public async Task<bool> HasAnyUrlAsync(string userId, string urlFilter,
        CancellationToken cancellationToken = default)
    {
        var configurationDomainId = _domainIdProvider.Get();
        // User id and filter are escaped so that characters such as '/' or '&' stay inside their
        // own path segment or query value.
        var url = $"tss/v1/products/{Realm.Common}/users/{Uri.EscapeDataString(userId)}/anyurl?domain={configurationDomainId}&urlFilter={Uri.EscapeDataString(urlFilter)}";
        var uri = new Uri(GetBaseAddress(), url);

        HttpRequestMessage request = new(HttpMethod.Get, uri);
        var response = await _httpClient.SendAsync(request, cancellationToken);

        // A non-success status throws HttpRequestException. Otherwise the body is expected to be a
        // JSON boolean such as true.
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadAsStringAsync(cancellationToken);

        return JsonConvert.DeserializeObject<bool>(result);
    }

    private Uri GetBaseAddress()
    {
        var configurationDomainId = _domainIdProvider.Get();
        var urlBuilder = new UriBuilder(_configuration[$"Domains:{configurationDomainId}:Public:Address:Agent"]);
        if (!urlBuilder.Path.EndsWith('/'))
        {
            urlBuilder.Path += "/";
        }

        return urlBuilder.Uri;
    }
}
