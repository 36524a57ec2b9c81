/*
 * Reads and writes configuration over an HTTP API through one HttpClient that the constructor
 * creates. Each read builds a relative URI with a query string and sends it through GetAsync,
 * which throws on a non-success status and turns the JSON body into model objects with Newtonsoft.
 * Builders then shape those models into domain and item collections. A write posts key changes
 * first and item changes second, then merges the per-entry states into one result. User settings
 * come back as plain text and are sent as JSON.
 */
using System.Globalization;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Extensions;
using Velletec.MetaService.Client.Sources.Models;

namespace Velletec.MetaService.Client.Sources;

/// <summary>
/// Represents a source of configuration data located in the MetaService.
/// </summary>
internal class MetaServiceSource :
    IConfigurationSource, IReadOnlyConfigurationSource, IUserConfigurationSource
{
    /// <summary>
    /// Every request goes through this client, and relative paths such as
    /// "api/configuration/domains" resolve against the base address set in the constructor.
    /// </summary>
    private readonly HttpClient _client;

    /// <summary>
    /// Initializes a new instance of the <see cref="MetaServiceSource"/> class.
    /// </summary>
    /// <param name="applicationKeyProvider">The application key provider.</param>
    /// <param name="metaServiceUriProvider">The MetaService URI provider.</param>
    internal MetaServiceSource(
        IApplicationKeyProvider applicationKeyProvider, IMetaServiceUriProvider metaServiceUriProvider)
    {
        ArgumentNullException.ThrowIfNull(applicationKeyProvider, nameof(applicationKeyProvider));
        ArgumentNullException.ThrowIfNull(metaServiceUriProvider, nameof(metaServiceUriProvider));

        // A null base address stops construction here, so no client is ever created that cannot
        // resolve the relative request paths.
        var baseAddress = metaServiceUriProvider.Get() ??
            throw new InvalidOperationException("The meta service URI provider returned null.");
        _client = new HttpClient { BaseAddress = baseAddress };

        var applicationKey = applicationKeyProvider.Get();
        // A null, empty or whitespace key adds no User-Agent product entry, and requests go out
        // without one.
        if (!string.IsNullOrWhiteSpace(applicationKey))
        {
            _client.DefaultRequestHeaders.UserAgent.Add(
                new ProductInfoHeaderValue(new ProductHeaderValue(applicationKey)));
        }
    }

    // IConfigurationSource / IReadOnlyConfigurationSource

    public async Task<IConfigurationDomains> GetAllConfigurationDomainsAsync()
    {
        var results = await GetAsync<IEnumerable<ConfigurationDomainInfo>>(
            $"api/configuration/domains").ConfigureAwait(false);

        return CreateConfigurationDomains(results);
    }

    public async Task<IConfigurationItems> GetConfigurationItemsAsync(
        string domainId, string key, CultureInfo? culture, int depth)
    {
        // The depth is turned into a wildcard key and a level count; for example, key "a.b" with
        // depth 3 becomes "a.b.*" with 2 levels.
        var (searchKey, levels) = GetSearchKeyAndLevels(key, depth);

        var uri = $"api/configuration/tiny-values".AddQueryString(new Dictionary<string, string>
        {
            { "Domain", domainId },
            { "Key", searchKey },
            { "UiCulture", culture?.ToString() },
            { "Levels", levels.ToString() },
            { "OnlySpecifiedDomain", "true" }
        });

        var results = await GetAsync<IEnumerable<ConfigurationValueTiny>>(uri).ConfigureAwait(false);

        // The builder gets the caller's key and depth, not the wildcard search key, so it can
        // place the returned values relative to the requested key.
        return CreateConfigurationItems(results, key, depth);
    }

    public async Task<IDomainsConfigurationItems> GetDomainsConfigurationItemsAsync(
        IConfigurationDomains? domains, string key, CultureInfo? culture, int depth)
    {
        // A null domain set is treated as empty, so it takes the case-0 branch and makes no
        // request.
        domains ??= ConfigurationDomains.Empty;

        switch (domains.Count)
        {
            case 0:
            {
                return DomainsConfigurationItems.Empty;
            }
            // One or two domains get one tiny-values request each; three or more share a single
            // bulk request.
            case 1:
            case 2:
            {
#pragma warning disable CA1851 // Possible multiple enumerations of 'IEnumerable' collection
                // Select is lazy, so no request starts until Task.WhenAll enumerates the sequence;
                // then all requests run at once. If any request fails, awaiting WhenAll rethrows
                // its exception.
                var tasks = domains.Keys.Select(x => GetConfigurationItemsBuilderAsync(x, key, culture, depth));
#pragma warning restore CA1851 // Possible multiple enumerations of 'IEnumerable' collection
                var builders = await Task.WhenAll(tasks).ConfigureAwait(false);
                // Each builder holds the items for a single domain, and AddRange merges them into
                // one combined result.
                return new DomainsConfigurationItems.Builder().AddRange(builders).Build();
            }
            default:
            {
                var (searchKey, levels) = GetSearchKeyAndLevels(key, depth);

                // This request has no domain parameter, so it may return values for domains that
                // were not asked for.
                var uri = $"api/configuration/bulk-values".AddQueryString(new Dictionary<string, string>
                {
                    { "Key", searchKey },
                    { "UiCulture", culture?.ToString() },
                    { "Levels", levels.ToString() }
                });

                var results = await GetAsync<IEnumerable<DomainConfigurationValues>>(uri).ConfigureAwait(false);

                // Keep(domains) limits the bulk results to the requested domains before FromKey
                // applies the key and depth.
                return CreateDomainsConfigurationItems(domains, results, key, depth);
            }
        }
    }

    public async Task<(bool Succeeded, IConfigurationDomain? Domain)> TryGetConfigurationDomainAsync(string domainId)
    {
        // The full domain list is fetched from the service on every call, and the lookup is done
        // locally afterwards.
        var domains = await GetAllConfigurationDomainsAsync().ConfigureAwait(false);

        var found = domains.TryGetValue(domainId, out var domain);
        return (found, domain);
    }

    // IConfigurationSource

    public async Task<(bool Succeeded, IConfigurationWriteResult? WriteResult)> TryWriteConfigurationAsync(
        string? domainId, IEnumerable<IModifiedConfigurationKey>? modifiedKeys,
        IEnumerable<IModifiedConfigurationItem>? modifiedItems)
    {
        // Keys are written and awaited before items; if the key post throws, the item change set
        // is never sent. Either step makes no request when its input is null or empty.
        var keysModels = await WriteConfigurationKeys(modifiedKeys).ConfigureAwait(false);
        var itemModels = await WriteConfigurationItems(domainId, modifiedItems).ConfigureAwait(false);

        // The helper's (success, result) tuple converts to the named return tuple, so Succeeded is
        // true only when neither list reports a failed entry.
        return CreateConfigurationWriteResult(keysModels, itemModels);
    }

    // IUserConfigurationSource

    public async Task<string?> GetUserConfigurationAsync(
        string domainId, string userId, string context, string key)
    {
        var uri = $"api/user-configuration".AddQueryString(new Dictionary<string, string>
        {
            { "Domain", domainId },
            { "ApplicationKey", context },
            { "Identity", userId },
            { "Key", key }
        });

        var request = new HttpRequestMessage(HttpMethod.Get, uri);
        // The service is asked for plain text, and the body is returned as raw text without JSON
        // parsing.
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));

        var response = await _client.SendAsync(request).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
    }

    public Task SetUserConfigurationAsync(
        string domainId, string userId, string context, string key, string value)
    {
        var request = new UserConfigurationRequest
        {
            Domain = domainId,
            ApplicationKey = context,
            Identity = userId,
            Key = key,
            KeyValue = value
        };

        // The non-generic PostAsync only checks the status code and discards any response body.
        return PostAsync("api/user-configuration", request);
    }

    #region Factory methods

    private static IConfigurationDomains CreateConfigurationDomains(IEnumerable<ConfigurationDomainInfo> results)
    {
        return new ConfigurationDomains.Builder().AddRange(results).Build();
    }

    private static IConfigurationItems CreateConfigurationItems(
        IEnumerable<ConfigurationValueTiny> results, string key, int depth)
    {
        var builder = new ConfigurationItems.Builder().AddRange(results).FromKey(key, depth);
        return builder.Build();
    }

    private static IDomainsConfigurationItems CreateDomainsConfigurationItems(
        IConfigurationDomains domains, IEnumerable<DomainConfigurationValues> results, string key, int depth)
    {
        var builder = new DomainsConfigurationItems.Builder(domains)
            .AddRange(results).Keep(domains).FromKey(key, depth);
        return builder.Build();
    }

    private static (bool success, IConfigurationWriteResult result) CreateConfigurationWriteResult(
        IEnumerable<StateListItem<Models.MetaKey>> metaKeys, IEnumerable<StateListItem<ConfigurationValue>> values)
    {
        // The results are materialized so that the failure count and the returned write result use
        // the same lists.
        var resultsKey = metaKeys.ToModifiedConfigurationKeyResults().ToList();
        var resultsItem = values.ToModifiedConfigurationItemResults().ToList();
        // For example, one failed key and no failed items give a count of 1, so success is false;
        // two empty writes give 0, so success is true.
        var success = resultsKey.GetFailedCount() + resultsItem.GetFailedCount() == 0;
        return (success, new ConfigurationWriteResult(resultsKey, resultsItem));
    }

    #endregion

    // Private methods

    private async Task<T> GetAsync<T>(string requestUri)
    {
        var response = await _client.GetAsync(requestUri).ConfigureAwait(false);
        // A non-2xx status raises HttpRequestException before the body is read.
        response.EnsureSuccessStatusCode();

        var jsonAsString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        return JsonConvert.DeserializeObject<T>(jsonAsString)!;
    }

    private async Task<DomainsConfigurationItems.Builder> GetConfigurationItemsBuilderAsync(
        string domainId, string key, CultureInfo? culture, int depth)
    {
        var configurationItems = await GetConfigurationItemsAsync(domainId, key, culture, depth).ConfigureAwait(false);
        // The builder holds a single domain's items, keyed by the id used for the request.
        return new DomainsConfigurationItems.Builder().Add(domainId, configurationItems);
    }

    private async Task PostAsync(string requestUri, object contentAsObject)
    {
        var json = JsonConvert.SerializeObject(contentAsObject);
        var stringContent = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

        var response = await _client.PostAsync(requestUri, stringContent).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// The return type is nullable because deserializing a JSON null body yields null.
    /// </summary>
    private async Task<T?> PostAsync<T>(string requestUri, object contentAsObject)
    {
        var json = JsonConvert.SerializeObject(contentAsObject);
        var stringContent = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

        var response = await _client.PostAsync(requestUri, stringContent).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        return JsonConvert.DeserializeObject<T>(responseBody);
    }

    private async Task<IEnumerable<StateListItem<Models.MetaKey>>> WriteConfigurationKeys(
        IEnumerable<IModifiedConfigurationKey>? modifiedKeys)
    {
        // The list is materialized so that Any and the model conversion do not enumerate the
        // caller's sequence twice; null becomes an empty list.
        modifiedKeys = modifiedKeys?.ToList() ?? [];
        if (!modifiedKeys.Any())
        {
            return [];
        }

        var models = modifiedKeys.ToModelStateListItems();
        const string requestUri = "api/administration/keys";
        var results = await PostAsync<IEnumerable<StateListItem<Models.MetaKey>>>(requestUri, models).ConfigureAwait(false);
        return results!;
    }

    private async Task<IEnumerable<StateListItem<ConfigurationValue>>> WriteConfigurationItems(
        string? domainId, IEnumerable<IModifiedConfigurationItem>? modifiedItems)
    {
        // As with keys, a null input becomes an empty list, and an empty change set skips the
        // request.
        modifiedItems = modifiedItems?.ToList() ?? [];
        if (!modifiedItems.Any())
        {
            return [];
        }

        // The domain id may be null and is passed to the request unchanged.
        var request = new SaveChangeSetRequest(domainId, modifiedItems);

        const string requestUri = "api/configuration/change-set";
        var results = await PostAsync<IEnumerable<StateListItem<ConfigurationValue>>>(requestUri, request)
            .ConfigureAwait(false);
        return results!;
    }

    private static (string key, int levels) GetSearchKeyAndLevels(string key, int depth)
    {
        // A depth of zero or less asks for the exact key only, with no wildcard and 0 levels.
        if (depth <= 0)
        {
            // Only the key as specified.
            return (key, 0);
        }

        // Include sub keys with the specified maximum depth.
        return (key + ".*", depth == int.MaxValue ? depth : depth - 1);
    }
}
