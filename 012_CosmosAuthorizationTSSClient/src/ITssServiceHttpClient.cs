/*
 * Contract for reading typed JSON or string responses from endpoints, with an optional JSON body
 * and an authorization context.
 */
namespace Cosmos.Authorization.TSS.Client;

using System.Net.Http.Json;

internal interface ITssServiceHttpClient
{
    Task<T> GetAsync<T>(string endpoint, AuthorizationContext authorizationContext);

    Task<string> GetStringAsync(string endpoint);

    Task<T> GetAsync<T>(string endpoint, JsonContent bodyData,
        AuthorizationContext authorizationContext);
}
