/*
 * Wraps a remote agent's HTTP API for reading claims, users, role and URL mappings and
 * configuration sections, and for creating, listing, reading and deleting files. Every request
 * first resolves the agent's base address from configuration through GetBaseAddressAsync, appends
 * a relative path and query, and then sends the request through the shared HttpClient. The private
 * helpers do the GET and deserialize the JSON, treating an empty body or a JSON null as an empty
 * result. Most public methods check their string arguments before any request is sent, then run
 * the request in a local async function.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Web;
using Cosmos.Domain.Enums;
using Cosmos.Domain.Reflection;
using Cosmos.Domain.ValueObjects;
using Velletec.MetaService.Client.Abstractions;

namespace Cosmos.Api.Client.ResourceAgent;

/// <summary>
/// The constructor rejects a null for any of its three dependencies with ArgumentNullException, so
/// every member can use the fields without null checks.
/// </summary>
internal class ResourceAgentClient(HttpClient httpClient, IConfigurationManager configurationManager, IConfigurationDomainIdProvider domainIdProvider) : IResourceAgentClient
{
    /// <summary>
    /// Configuration key passed to GetUriAsync in GetBaseAddressAsync to look up the agent's root
    /// URI.
    /// </summary>
    private const string AgentMetaAddressKey = "mak://Agent";

    private readonly HttpClient _client = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
    private readonly IConfigurationManager _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
    private readonly IConfigurationDomainIdProvider _domainIdProvider = domainIdProvider ?? throw new ArgumentNullException(nameof(domainIdProvider));

    /// <summary>
    /// Validation runs in this non-async method, so a bad identity throws ArgumentException when
    /// the method is called, not when the returned task is awaited. The local GetAsync does the
    /// actual request. The same split is used by the other non-async public methods.
    /// </summary>
    public Task<IEnumerable<ResourceAgentClaimDto>> GetClaimsAsync(Realm realm, string identity, CancellationToken cancellationToken = default)
    {
        if (String.IsNullOrEmpty(identity)) { throw new ArgumentException("The identity cannot be null or empty.", nameof(identity)); }

        async Task<IEnumerable<ResourceAgentClaimDto>> GetAsync()
        {
            var baseAddress = await GetBaseAddressAsync();
            // The identity is escaped as one path segment, so a value containing "/" or "?" stays
            // inside the users/{identity} segment. Realm is inserted through its ToString without
            // escaping.
            var requestUri = new Uri(baseAddress, $"tss/v1/products/{realm}/users/{Uri.EscapeDataString(identity)}/claims");
            return await GetClaimsAsync(requestUri, cancellationToken);
        }

        return GetAsync();
    }

    public Task<IEnumerable<ResourceAgentClaimDto>> GetUserProfileClaimsAsync(Realm realm, string identity, CancellationToken cancellationToken = default)
    {
        if (String.IsNullOrEmpty(identity)) { throw new ArgumentException("The identity cannot be null or empty.", nameof(identity)); }

        async Task<IEnumerable<ResourceAgentClaimDto>> GetAsync()
        {
            var baseAddress = await GetBaseAddressAsync();
            // Same flow as GetClaimsAsync, but reads the profile-claims resource. The results pass
            // through the same claim-value rewrite.
            var requestUri = new Uri(baseAddress, $"tss/v1/products/{realm}/users/{Uri.EscapeDataString(identity)}/profile-claims");
            return await GetClaimsAsync(requestUri, cancellationToken);
        }

        return GetAsync();
    }

    public Task<IEnumerable<ResourceAgentClaimDto>> GetClaimsByRoleAsync(Realm realm, string identity, string role, CancellationToken cancellationToken = default)
    {
        if (String.IsNullOrEmpty(identity)) { throw new ArgumentException("The identity cannot be null or empty.", nameof(identity)); }
        if (String.IsNullOrEmpty(role)) { throw new ArgumentException("The role cannot be null or empty.", nameof(role)); }

        async Task<IEnumerable<ResourceAgentClaimDto>> GetAsync()
        {
            var baseAddress = await GetBaseAddressAsync();
            // This overload filters a single user's claims and uses the query key "roles". The
            // realm-wide overload below uses "role".
            var requestUri = new Uri(baseAddress, $"tss/v1/products/{realm}/users/{Uri.EscapeDataString(identity)}/claims?roles={Uri.EscapeDataString(role)}");
            return await GetClaimsAsync(requestUri, cancellationToken);
        }

        return GetAsync();
    }

    public Task<IEnumerable<ResourceAgentClaimDto>> GetClaimsByRoleAsync(Realm realm, string role, CancellationToken cancellationToken = default)
    {
        if (String.IsNullOrEmpty(role)) { throw new ArgumentException("The role cannot be null or empty.", nameof(role)); }

        async Task<IEnumerable<ResourceAgentClaimDto>> GetAsync()
        {
            var baseAddress = await GetBaseAddressAsync();
            // Realm-wide lookup: returns the claims tied to a role without naming a user.
            var requestUri = new Uri(baseAddress, $"tss/v1/products/{realm}/roles/claims?role={Uri.EscapeDataString(role)}");
            return await GetClaimsAsync(requestUri, cancellationToken);
        }

        return GetAsync();
    }
    
    public Task<IEnumerable<ResourceAgentClaimDto>> GetUrlClaimsByRoleAsync(Realm realm, string role, CancellationToken cancellationToken = default)
    {
        if (String.IsNullOrEmpty(role)) { throw new ArgumentException("The role cannot be null or empty.", nameof(role)); }

        async Task<IEnumerable<ResourceAgentClaimDto>> GetAsync()
        {
            var baseAddress = await GetBaseAddressAsync();
            var requestUri = new Uri(baseAddress, $"tss/v1/products/{realm}/role-urls?id={Uri.EscapeDataString(role)}");

            // The endpoint returns plain strings. Each one is wrapped as a claim with the URI
            // claim type, so callers get the same DTO shape as the other claim lookups. The Select
            // is deferred and runs only when the caller enumerates.
            var urls = await GetStringsAsync(requestUri, cancellationToken);
            return urls.Select(tssUrl => new ResourceAgentClaimDto { ClaimType = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/uri", Value = tssUrl });
        }

        return GetAsync();
    }

    public async Task<IEnumerable<ResourceAgentClaimDto>> GetFunctionalClaimsAsync(Realm realm, IEnumerable<string> roles, IEnumerable<string> urls, CancellationToken cancellationToken = default)
    {
        // ParseQueryString on an empty string gives a collection whose ToString URL-encodes values
        // and repeats keys. For example, roles ["a","b"] and urls ["/x"] produce
        // roles=a&roles=b&urls=%2fx. Neither sequence is checked for null before it is enumerated.
        var query = HttpUtility.ParseQueryString(String.Empty);
        foreach (string role in roles) { query.Add(nameof(roles), role); }
        foreach (var url in urls) { query.Add(nameof(urls), url); }

        var baseAddress = await GetBaseAddressAsync();
        var requestUri = new Uri(baseAddress, $"tss/v1/products/{realm}/functional-claims?{query}");

        return await GetClaimsAsync(requestUri, cancellationToken);
    }

    public Task<IEnumerable<string>> GetRoleIdsByUrlAsync(Realm realm, string url, CancellationToken cancellationToken = default)
    {
        if (String.IsNullOrEmpty(url)) { throw new ArgumentException("The URL cannot be null or empty.", nameof(url)); }

        async Task<IEnumerable<string>> GetAsync()
        {
            var baseAddress = await GetBaseAddressAsync();
            var requestUri = new Uri(baseAddress, $"tss/v1/products/{realm}/urls/{Uri.EscapeDataString(url)}/roles");
            return await GetStringsAsync(requestUri, cancellationToken);
        }

        return GetAsync();
    }

    public async Task<IEnumerable<ResourceAgentUserDto>> GetUsersByRolesAsync(Realm realm, IEnumerable<string> roles, Boolean includeUsersWithAllRoles, OffsetPaginationInfo pagination, ModifiedInfo modified, CancellationToken cancellationToken = default)
    {
        var query = HttpUtility.ParseQueryString(String.Empty);
        // A null roles sequence counts as empty, so the query then carries only the flag and any
        // paging or date values.
        foreach (string role in roles ?? Enumerable.Empty<string>()) { query.Add(nameof(roles), role); }
        // Boolean.ToString gives "True" or "False".
        query.Add(nameof(includeUsersWithAllRoles), includeUsersWithAllRoles.ToString());

        // Offset, limit and the two dates are optional. Any of them that is null is left out of
        // the query entirely rather than sent empty.
        var (offset, limit) = pagination;
        if (offset is not null) { query.Add(nameof(offset), offset.Value.ToString()); }
        if (limit is not null) { query.Add(nameof(limit), limit.Value.ToString()); }

        var (modifiedAfter, modifiedBefore) = modified;
        // The "o" round-trip format writes an ISO 8601 timestamp with fractional seconds and
        // offset or kind information, so the server can parse it without depending on culture.
        if (modifiedAfter is not null) { query.Add(nameof(modifiedAfter), modifiedAfter.Value.ToString("o")); }
        if (modifiedBefore is not null) { query.Add(nameof(modifiedBefore), modifiedBefore.Value.ToString("o")); }

        var baseAddress = await GetBaseAddressAsync();
        var requestUri = new Uri(baseAddress, $"tss/v1/products/{realm}/users-by-roles?{query}");

        return await GetTssUsersAsync(requestUri, cancellationToken);
    }

    public Task<IEnumerable<ResourceAgentUserDto>> GetUsersAsync(Realm realm, IEnumerable<String> userIds, CancellationToken cancellationToken = default)
    {
        // The query is built before the local function runs, so a null userIds fails at call time.
        var query = HttpUtility.ParseQueryString(String.Empty);
        foreach (string userId in userIds) { query.Add(nameof(userIds), userId); }

        async Task<IEnumerable<ResourceAgentUserDto>> GetAsync()
        {
            var baseAddress = await GetBaseAddressAsync();
            var requestUri = new Uri(baseAddress, $"tss/v1/products/{realm}/users-by-ids?{query}");
            return await GetTssUsersAsync(requestUri, cancellationToken);
        }

        return GetAsync();
    }

    public Task<ResourceAgentUserDto> GetUserByIdAsync(Realm realm, string identity, CancellationToken cancellationToken = default)
    {
        if (String.IsNullOrEmpty(identity)) { throw new ArgumentException("The identity cannot be null or empty.", nameof(identity)); }

        async Task<ResourceAgentUserDto> GetAsync()
        {
            var baseAddress = await GetBaseAddressAsync();
            var requestUri = new Uri(baseAddress, $"tss/v1/products/{realm}/users/{Uri.EscapeDataString(identity)}");
            // Resolves to null when the response body is empty.
            return await GetTssUserByIdAsync(requestUri, cancellationToken);
        }

        return GetAsync();
    }

    public Task CreateFileAsync(string filePath, Stream dataStream, CancellationToken cancellationToken = default)
    {
        if (String.IsNullOrEmpty(filePath)) { throw new ArgumentException("The file path cannot be null or empty.", nameof(filePath)); }

        async Task CreateAsync()
        {
            var baseAddress = await GetBaseAddressAsync();
            // Create, read and delete all address the same api/v2/files resource with a filePath
            // query. Only the HTTP verb differs.
            var requestUri = new Uri(baseAddress, $"api/v2/files?filePath={Uri.EscapeDataString(filePath)}");

            // The caller's stream is sent as the raw request body. Its position at call time sets
            // where the upload starts.
            HttpContent content = new StreamContent(dataStream);
            using var response = await _client.PostAsync(requestUri, content, cancellationToken);
            // A non-success status raises HttpRequestException, so a completed task means the
            // agent accepted the upload.
            response.EnsureSuccessStatusCode();
        }

        return CreateAsync();
    }

    public Task DeleteFileAsync(string filePath, CancellationToken cancellationToken = default)
    {
        if (String.IsNullOrEmpty(filePath)) { throw new ArgumentException("The file path cannot be null or empty.", nameof(filePath)); }

        async Task DeleteAsync()
        {
            var baseAddress = await GetBaseAddressAsync();
            var requestUri = new Uri(baseAddress, $"api/v2/files?filePath={Uri.EscapeDataString(filePath)}");
            using var response = await _client.DeleteAsync(requestUri, cancellationToken);
            response.EnsureSuccessStatusCode();
        }

        return DeleteAsync();
    }

    public async Task<IEnumerable<ResourceAgentFileInfoDto>> ListFilesAsync(IEnumerable<string> fileNamePatterns, IEnumerable<string> subDirectories, CancellationToken cancellationToken = default)
    {
        var query = HttpUtility.ParseQueryString(String.Empty);
        // Null or empty name patterns are dropped from the query. Subdirectory values are added as
        // given, including empty ones.
        foreach (var fileNamePattern in fileNamePatterns) { if (!String.IsNullOrEmpty(fileNamePattern)) { query.Add(nameof(fileNamePatterns), fileNamePattern); } }
        foreach (var subDir in subDirectories) { query.Add(nameof(subDirectories), subDir); }

        var baseAddress = await GetBaseAddressAsync();
        var requestUri = new Uri(baseAddress, $"api/v2/files?{query}");

        // GetStringAsync throws HttpRequestException for a non-success status. An empty body or a
        // JSON null is returned as an empty sequence.
        var json = await _client.GetStringAsync(requestUri, cancellationToken);
        if (String.IsNullOrEmpty(json))
        {
            return Enumerable.Empty<ResourceAgentFileInfoDto>();
        }

        return JsonSerializer.Deserialize<IEnumerable<ResourceAgentFileInfoDto>>(json) ??
                    Enumerable.Empty<ResourceAgentFileInfoDto>();
    }
    
    public Task<Stream> ReadFileAsync(string filePath, CancellationToken cancellationToken = default)
    {
        if (String.IsNullOrEmpty(filePath)) { throw new ArgumentException("The file path cannot be null or empty.", nameof(filePath)); }

        async Task<Stream> ReadAsync()
        {
            var baseAddress = await GetBaseAddressAsync();
            var requestUri = new Uri(baseAddress, $"api/v2/files?filePath={Uri.EscapeDataString(filePath)}");
            // Returns the response body stream directly. The caller owns it and must dispose it to
            // release the connection.
            return await _client.GetStreamAsync(requestUri, cancellationToken);
        }

        return ReadAsync();
    }

    public Task<IEnumerable<TssConfigurationDto>> GetTssConfigurationAsync(Realm realm, string id, string section, CancellationToken cancellationToken = default)
    {
        if (String.IsNullOrEmpty(id)) { throw new ArgumentException("The ID cannot be null or empty.", nameof(id)); }
        if (String.IsNullOrEmpty(section)) { throw new ArgumentException("The section cannot be null or empty.", nameof(section)); }

        async Task<IEnumerable<TssConfigurationDto>> GetAsync()
        {
            var baseAddress = await GetBaseAddressAsync();
            // Parameters go in the query string here, using the keys realm, Id and Section. Only
            // id and section are escaped.
            var requestUri = new Uri(baseAddress, $"tss/v1/configuration?realm={realm}&Id={Uri.EscapeDataString(id)}&Section={Uri.EscapeDataString(section)}");

            var json = await _client.GetStringAsync(requestUri, cancellationToken);
            if (String.IsNullOrEmpty(json))
            {
                return Enumerable.Empty<TssConfigurationDto>();
            }

            return JsonSerializer.Deserialize<IEnumerable<TssConfigurationDto>>(json) ??
                    Enumerable.Empty<TssConfigurationDto>();
        }

        return GetAsync();
    }

    /// <summary>
    /// Called once per request, so the domain's configuration reader and the agent URI are fetched
    /// again each time rather than cached.
    /// </summary>
    private async Task<Uri> GetBaseAddressAsync()
    {
        var domainId = _domainIdProvider.Get();
        var reader = await _configurationManager.GetReaderAsync(domainId);

        var uri = await reader.GetUriAsync(AgentMetaAddressKey);
        var builder = new UriBuilder(uri);
        if (!builder.Path.EndsWith("/"))
        {
            builder.Path += "/";
        }

        return builder.Uri;
    }


    private async Task<IEnumerable<ResourceAgentClaimDto>> GetClaimsAsync(Uri requestUri, CancellationToken cancellationToken = default)
    {
        var json = await _client.GetStringAsync(requestUri, cancellationToken);
        if (String.IsNullOrEmpty(json))
        {
            return Enumerable.Empty<ResourceAgentClaimDto>();
        }

        // Deserialize uses default options, so property-name matching is case-sensitive to the
        // DTO's declared names or attributes.
        var claims = JsonSerializer.Deserialize<IEnumerable<ResourceAgentClaimDto>>(json);
        // The Select is deferred. The rewrite runs on each enumeration and changes the
        // deserialized DTO objects in place.
        var results = (claims ?? Enumerable.Empty<ResourceAgentClaimDto>())
            .Select(c =>
            {
                // A person-id or SSN-type claim whose value parses as a PersonId of type Ssn has
                // its value replaced by the parsed Id. Values that fail to parse, or that parse as
                // other id types, pass through unchanged.
                if ((c.ClaimType == "http://schemas.zaltaria.net/2013/03/identity/claims/personid" || c.ClaimType == "http://schemas.zaltaria.net/2013/03/identity/claims/tssssn") &&
                    PersonId.TryCreate(c.Value, out PersonId personId) &&
                    personId.Type == PersonIdType.Ssn)
                {
                    c.Value = personId.Id;
                }

                return c;
            });

        return results;
    }

    /// <summary>
    /// Shared by the role-URL and URL-role lookups. Expects the body to be a JSON array of strings.
    /// </summary>
    private async Task<IEnumerable<string>> GetStringsAsync(Uri requestUri, CancellationToken cancellationToken = default)
    {
        var json = await _client.GetStringAsync(requestUri, cancellationToken);
        if (String.IsNullOrEmpty(json))
        {
            return Enumerable.Empty<string>();
        }

        return JsonSerializer.Deserialize<IEnumerable<string>>(json) ?? Enumerable.Empty<string>();
    }

    /// <summary>
    /// Used by both multi-user queries. A missing or null array is returned as an empty sequence
    /// rather than null.
    /// </summary>
    private async Task<IEnumerable<ResourceAgentUserDto>> GetTssUsersAsync(Uri requestUri, CancellationToken cancellationToken = default)
    {
        var json = await _client.GetStringAsync(requestUri, cancellationToken);
        if (String.IsNullOrEmpty(json))
        {
            return Enumerable.Empty<ResourceAgentUserDto>();
        }

        var items = JsonSerializer.Deserialize<IEnumerable<ResourceAgentUserDto>>(json);
        return items ?? Enumerable.Empty<ResourceAgentUserDto>();
    }

    private async Task<ResourceAgentUserDto> GetTssUserByIdAsync(Uri requestUri, CancellationToken cancellationToken = default)
    {
        var json = await _client.GetStringAsync(requestUri, cancellationToken);
        if (String.IsNullOrEmpty(json))
        {
            // Unlike the list helpers, an empty body yields null here instead of an empty value. A
            // JSON null body likewise deserializes to null.
            return null;
        }

        return JsonSerializer.Deserialize<ResourceAgentUserDto>(json);
    }
}
