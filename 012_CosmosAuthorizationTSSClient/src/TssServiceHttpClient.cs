/*
 * Sends HTTP requests to an address read from the configuration key Public:Address:we_tss_service,
 * and returns typed JSON results or strings. Every call first builds the base URI through
 * GetBaseAddress, then resolves the endpoint against it. Both typed methods attach the
 * authorization context with SetAuthorizationContext, but the string method does not. Each method
 * throws on a non-success status through EnsureSuccessStatusCode before reading the body.
 */
using System.Net.Http.Json;
using Cosmos.Http;
using Microsoft.Extensions.Configuration;

namespace Cosmos.Authorization.TSS.Client;

internal class TssServiceHttpClient(
    HttpClient httpClient,
    IConfiguration configuration) : ITssServiceHttpClient
{
    private readonly HttpClient _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));

    private readonly IConfiguration _configuration =
        configuration ?? throw new ArgumentNullException(nameof(configuration));

    public async Task<T> GetAsync<T>(string endpoint, AuthorizationContext authorizationContext)
    {
        // The base path always ends in '/', so a relative endpoint is appended to it: path /api
        // plus "users" gives /api/users, whereas without the slash it would give /users.
        var requestUri = new Uri(GetBaseAddress(), endpoint);

        var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

        request.SetAuthorizationContext(authorizationContext);

        var response = await _httpClient.SendAsync(request);

        response.EnsureSuccessStatusCode();

        // A JSON body of literal null yields default for T rather than throwing.
        return await response.Content.ReadFromJsonAsync<T>() ?? default!;
    }

    public async Task<string> GetStringAsync(string endpoint)
    {
        var requestUri = new Uri(GetBaseAddress(), endpoint);

        var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

        var response = await _httpClient.SendAsync(request);

        response.EnsureSuccessStatusCode();

        return await response.Content.ReadAsStringAsync();
    }

    public async Task<T> GetAsync<T>(
        string endpoint,
        JsonContent bodyData,
        AuthorizationContext authorizationContext)
    {
        ArgumentNullException.ThrowIfNull(bodyData);

        var requestUri = new Uri(GetBaseAddress(), endpoint);

        // The request is sent as POST so that it can carry bodyData, even though the method is
        // named GetAsync.
        var request = new HttpRequestMessage(HttpMethod.Post, requestUri);

        request.SetAuthorizationContext(authorizationContext);

        request.Content = bodyData;

        var response = await _httpClient.SendAsync(request);

        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<T>() ?? default!;
    }

    private Uri GetBaseAddress()
    {
        // The ! only silences nullable warnings; if the key is missing, null reaches UriBuilder,
        // which throws.
        var builder = new UriBuilder(_configuration["Public:Address:we_tss_service"]!);

        if (!builder.Path.EndsWith('/'))
        {
            builder.Path += "/";
        }

        return builder.Uri;
    }
}
