/*
 * Fetches a user's claims from a remote HTTP endpoint. GetAsync asks the configured retriever for
 * the base URI and appends ApiPath. It then sends a GET request carrying the authorization context
 * and maps the returned JSON array of claim DTOs to Claim objects through ToClaim. The retriever,
 * the path and the HttpClient are all fixed at construction, and no state changes between calls.
 */
using Microsoft.Extensions.Options;
using Cosmos.Api.Models;
using Cosmos.Http;
using System.Security.Claims;
using System.Text.Json;

namespace Cosmos.Authorization.ClaimsProvider
{
    public class ApiClaimsProvider : IAuthorizationClaimsProvider
    {
        private readonly HttpClient _client;
        private readonly ApiClaimsProviderOptions _options;
        private readonly IServiceProvider _serviceProvider;

        public ApiClaimsProvider(
            HttpClient httpClient,
            IOptions<ApiClaimsProviderOptions> options,
            IServiceProvider serviceProvider)
        {
            if (options.Value == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            // Checked here so that a missing base URI source fails when the provider is resolved
            // rather than on the first request.
            if (options.Value.ApiBaseUriRetriever == null)
            {
                throw new ArgumentNullException(
                    nameof(options.Value.ApiBaseUriRetriever),
                    $"The API base URI retriever cannot be null. Set either the '{nameof(ApiClaimsProviderOptions)}.{nameof(ApiClaimsProviderOptions.ApiBaseUriMetaKey)}' or the '{nameof(ApiClaimsProviderOptions)}.{nameof(ApiClaimsProviderOptions.ApiBaseUriRetriever)}'.");
            }

            _client = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _options = options.Value;
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        public async Task<IEnumerable<Claim>> GetAsync(ClaimsIdentity identity, AuthorizationContext context)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }
            // A null context is treated as an empty one rather than rejected.
            if (context == null)
            {
                context = new AuthorizationContext();
            }

            if (_options.ApiBaseUriRetriever == null)
            {
                throw new InvalidOperationException("The API base URI retriever cannot be null.");
            }

            var uri = await _options.ApiBaseUriRetriever(_serviceProvider);

            var apiPath = _options.ApiPath;
            // The two branches are needed because Uri(base, relative) replaces the last segment of
            // a base that has no trailing slash: a base ending in '/svc' plus 'api/v1/claims'
            // would drop 'svc'. With a trailing slash the relative path is appended. TrimStart
            // stops a leading '/' from resetting the path to the host root.
            if (!string.IsNullOrEmpty(apiPath))
            {
                uri = uri.OriginalString.EndsWith('/')
                    ? new Uri(uri, apiPath.TrimStart('/'))
                    : new Uri(uri.OriginalString + "/" + apiPath.TrimStart('/'));
            }

            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            request.SetAuthorizationContext(context);

            var response = await _client.SendAsync(request);
            // Any non-success status throws HttpRequestException, so a failed call never yields an
            // empty or partial claim list.
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync();
            // An empty body means no claims. A JSON literal null is also mapped to an empty
            // sequence below.
            if (string.IsNullOrEmpty(content))
            {
                return Enumerable.Empty<Claim>();
            }

            var claimsDtoCollection = JsonSerializer.Deserialize<IEnumerable<ClaimDto>>(content);

            // Select is deferred: ToClaim runs each time the returned sequence is enumerated, not
            // here.
            return (claimsDtoCollection ?? Enumerable.Empty<ClaimDto>()).Select(ToClaim);
        }

        /// <summary>
        /// Claim's constructor rejects a null type or value, so both fall back to empty strings. A
        /// null value type or issuer takes Claim's own default.
        /// </summary>
        private static Claim ToClaim(ClaimDto claimDto)
        {
            return new Claim(
                claimDto.Type ?? string.Empty,
                claimDto.Value ?? string.Empty,
                claimDto.ValueType,
                claimDto.Issuer,
                claimDto.OriginalIssuer);
        }
    }
}
