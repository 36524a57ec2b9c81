/*
 * Fetches claims from a remote HTTP endpoint whose base address is read from configuration on each
 * call. GetAsync gets the base address from GetBaseAddressAsync, sends a GET that carries only the
 * "role" entry of the authorization context, deserializes the JSON body into ClaimDto items and
 * maps each one with ToClaim. The identity argument plays no part in building the request.
 */
using Cosmos.Api.Models;
using Velletec.MetaService.Client.Abstractions;
using System.Security.Claims;
using Cosmos.Http;
using System.Text.Json;

namespace Cosmos.Authorization.ClaimsProvider
{
    /// <summary>
    /// An <see cref="IAuthorizationClaimsProvider"/> that read claims from EC Common API.
    /// </summary>
    public class EcCommonApiClaimsProvider : IAuthorizationClaimsProvider
    {
        private readonly HttpClient _client;
        private readonly IConfigurationManager _configurationManager;

        /// <summary>
        /// Initializes a new instance of <see cref="EcCommonApiClaimsProvider"/>.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="configurationManager"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public EcCommonApiClaimsProvider(HttpClient client, IConfigurationManager configurationManager)
        {
            ArgumentNullException.ThrowIfNull(client, nameof(client));
            ArgumentNullException.ThrowIfNull(configurationManager, nameof(configurationManager));

            _client = client;
            _configurationManager = configurationManager;
        }

        /// <summary>
        /// Returns a collection of claims for an <see cref="ClaimsIdentity"/>.
        /// </summary>
        /// <param name="identity"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task<IEnumerable<Claim>> GetAsync(ClaimsIdentity identity, AuthorizationContext context)
        {
            // Retrieve address
            var baseAddress = await GetBaseAddressAsync();
            var address = new Uri(baseAddress, "api/v1/claims");

            // Setup HTTP request
            var request = new HttpRequestMessage(HttpMethod.Get, address);

            // Add role to AuthorizationContext
            if (context?.TryGetValue("role", out var role) is true
                && !string.IsNullOrWhiteSpace(role))
            {
                // A new context holding only the role is attached, so other context entries are
                // not sent. The role is forwarded only when it is present and not whitespace.
                var contextRole = new AuthorizationContext
                {
                    ["role"] = role
                };
                request.SetAuthorizationContext(contextRole);
            }

            // Send request
            var message = await _client.SendAsync(request);
            // A non-success status throws HttpRequestException, so callers see a failure rather
            // than an empty claim list.
            message.EnsureSuccessStatusCode();

            // Read string
            var claimsJson = await message.Content.ReadAsStringAsync();

            // An empty body returns no claims instead of making the deserializer throw a
            // JsonException.
            if (string.IsNullOrEmpty(claimsJson))
            {
                return [];
            }

            // Default serializer options are used, so JSON property names match case-sensitively
            // unless ClaimDto maps them itself.
            var claimDtos = JsonSerializer.Deserialize<IEnumerable<ClaimDto>>(claimsJson);

            // A literal JSON null deserializes to null and becomes an empty sequence. Select is
            // lazy, so ToClaim runs only when the caller enumerates the result.
            return (claimDtos ?? [])
                .Select(ToClaim);
        }

        private async Task<Uri> GetBaseAddressAsync()
        {
            // The base address is looked up on every call and is not cached in this class.
            var reader = await _configurationManager.GetSystemReaderAsync();
            var commonApiUri = await reader.GetUriAsync("mak://we_ec_common_api");

            var builder = new UriBuilder(commonApiUri);
            // Without this slash, the last path segment of the configured address would be
            // replaced when the relative path is resolved.
            if (!builder.Path.EndsWith("/"))
            {
                builder.Path += "/";
            }

            return builder.Uri;
        }

        private static Claim ToClaim(ClaimDto claimDto)
        {
            // Claim's constructor rejects a null type or value, so those become empty strings. A
            // null value type, issuer or original issuer is left for Claim to default.
            return new Claim(
                claimDto.Type ?? string.Empty,
                claimDto.Value ?? string.Empty,
                claimDto.ValueType,
                claimDto.Issuer,
                claimDto.OriginalIssuer);
        }
    }
}
