/*
 * Sends create, exists and remove identity requests to the identity provider over HTTP. Each
 * public method gets a named client, posts to a relative REST path that carries the domain from
 * the domain id provider, and reads the plain-text reply. A 400 reply whose body has a Status and
 * a Message is rethrown as an HttpRequestException with the server's message. Any other failure
 * status goes through EnsureSuccessStatusCode. The create method can prepend a runtime context
 * property and then parses the new identity key from the reply.
 */
using Velletec.MetaService.Client.Abstractions;
using Velletec.Runtime.Abstractions;
using Velletec.Security.Authentication.Artifact.Client.Providers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Artifact.Client
{
    /// <summary>
    /// Represents a default implementation of artifact identity manager.
    /// </summary>
    public class DefaultIdentityManager : IIdentityManager
    {
        private readonly IIdentityProviderUriProvider _identityProviderUriProvider;
        private readonly IHttpClientFactory _clientFactory;
        private readonly IConfigurationDomainIdProvider _domainIdProvider;
        /// <summary>
        /// Runtime information may stay null, and then CreateIdentityAsync adds no RuntimeContext
        /// property.
        /// </summary>
        private readonly IRuntimeInformation _runtimeInformation;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultIdentityManager"/> class.
        /// </summary>
        /// <param name="clientFactory">
        /// The HTTP client factory that will be user to create a client to 
        /// execute a request on the Identity Provider.
        /// </param>
        /// <param name="identityProviderUri">
        /// The Uri of the identity provider.
        /// </param>
        public DefaultIdentityManager(IHttpClientFactory clientFactory, Uri identityProviderUri, 
            IConfigurationDomainIdProvider domainIdProvider = default, IRuntimeInformation runtimeInformation = default) :
                this(clientFactory,
                    new IdentityProviderUriProvider(identityProviderUri), domainIdProvider, runtimeInformation)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultIdentityManager"/> class.
        /// </summary>
        /// <param name="clientFactory">
        /// The HTTP client factory that will be user to create a client to 
        /// execute a request on the Identity Provider.
        /// </param>
        /// <param name="identityProviderUriProvider">
        /// The provider for the Uri of the identity provider.
        /// </param>
        public DefaultIdentityManager(IHttpClientFactory clientFactory,
            IIdentityProviderUriProvider identityProviderUriProvider, 
            IConfigurationDomainIdProvider domainIdProvider = default, IRuntimeInformation runtimeInformation = default)
        {
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            _identityProviderUriProvider = identityProviderUriProvider ?? 
                throw new ArgumentNullException(nameof(identityProviderUriProvider));
            _domainIdProvider = domainIdProvider ?? NullConfigurationDomainIdProvider.Instance;
            _runtimeInformation = runtimeInformation;
        }

        /// <inheritdoc/>
        public async Task<string> CreateIdentityAsync(IEnumerable<KeyValuePair<string, string>> properties)
        {
            // A null sequence throws, but an empty one is accepted; with no runtime information
            // the request body is then empty.
            if (properties is null) throw new ArgumentNullException(nameof(properties));

            var client = await GetClientAsync();
            var uri = new Uri($"REST/V1/IdentityProvider.aspx/CreateIdentity?domain={GetDomainId()}", 
                UriKind.Relative);

            if (_runtimeInformation != null)
            {
                var runtimeContext = _runtimeInformation.GetSecurityRuntimeContext();
                // The runtime entry comes first, so a caller entry with the same key wins after
                // grouping. For example, RuntimeContext=A from the runtime and runtimecontext=B
                // from the caller leave only runtimecontext=B. Union also drops exact duplicate
                // pairs.
                properties = new[] { new KeyValuePair<string, string>("RuntimeContext", runtimeContext.Name) }
                    .Union(properties);
            }

            // Keys are compared case-insensitively and only the last pair for each key is kept.
            // Groups keep the order in which each key first appeared.
            var propertiesUnique = properties
                .GroupBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.Last());

            var contentBuilder = new StringBuilder();
            foreach (var property in propertiesUnique)
            {
                // Null or empty keys are dropped only after grouping. A null value becomes an
                // empty string, so Name with a null value is sent as the line Property_Name=.
                if (!string.IsNullOrEmpty(property.Key))
                    contentBuilder.AppendLine($"Property_{property.Key}={property.Value ?? string.Empty}");
            }
            var content = new StringContent(contentBuilder.ToString(), Encoding.UTF8, "text/plain");
            var response = await client.PostAsync(uri, content);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // A 400 body without a readable message falls through to EnsureSuccessStatusCode,
                // which throws its own generic exception.
                if (DeserializeException(await response.Content.ReadAsStringAsync(), out var exception))
                { 
                    throw exception;
                }
            }

            response.EnsureSuccessStatusCode();

            // If the body does not match the expected shape, an empty string is returned rather
            // than an exception.
            return DeserializeIdentityKey(await response.Content.ReadAsStringAsync());
        }

        /// <inheritdoc/>
        public async Task<bool> ExistsIdentityAsync(string identityKey)
        {
            if (string.IsNullOrEmpty(identityKey)) throw new ArgumentException("The identity key cannot be null or empty.",
                nameof(identityKey));

            var client = await GetClientAsync();
            var uri = new Uri($"REST/V1/IdentityProvider.aspx/ExistsIdentity/{identityKey}?domain={GetDomainId()}", UriKind.Relative);
            var response = await client.PostAsync(uri, default);

            // Only a 404 whose body starts with Status=3 is read as "not found". Any other 404
            // body reaches EnsureSuccessStatusCode and throws.
            if(response.StatusCode == HttpStatusCode.NotFound)
            {
                var match = Regex.Match(await response.Content.ReadAsStringAsync(), "^Status=3.*?$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (match.Success) return false;
            }

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                if (DeserializeException(await response.Content.ReadAsStringAsync(), out var exception))
                {
                    throw exception;
                }
            }
 
            response.EnsureSuccessStatusCode();

            // Any success status code counts as the identity existing.
            return true;
        }

        /// <inheritdoc/>
        public async Task RemoveIdentityAsync(string identityKey)
        {
            if (string.IsNullOrEmpty(identityKey)) throw new ArgumentException("The identity key cannot be null or empty.",
                nameof(identityKey));

            var client = await GetClientAsync();
            var uri = new Uri($"REST/V1/IdentityProvider.aspx/RemoveIdentity/{identityKey}?domain={GetDomainId()}", UriKind.Relative);
            var response = await client.PostAsync(uri, default);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                if (DeserializeException(await response.Content.ReadAsStringAsync(), out var exception))
                {
                    throw exception;
                }
            }

            response.EnsureSuccessStatusCode();
        }

        private static bool DeserializeException(string responseContent, out Exception exception)
        {
            exception = default;

            // A null body is treated as empty and so fails to match. After Message= the greedy
            // capture runs to the last character that is not a line break. For example,
            // "Status=2\r\nMessage=Unknown domain\r\n" yields "Unknown domain"; any lines that
            // follow the message are kept in it.
            var match = Regex.Match(responseContent ?? string.Empty, "^Status=(\\d+).*?(Message=(.*[^\\r\\n])|$)",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);

            if (!match.Success) return false;
            var message = match.Groups[3].Value;
            // A Status with no Message leaves group 3 empty, so no exception is built and the
            // caller falls back to EnsureSuccessStatusCode.
            if (string.IsNullOrEmpty(message)) return false;

            exception = new HttpRequestException(message, default, HttpStatusCode.BadRequest);
            return true;
        }

        private static string DeserializeIdentityKey(string responseContent)
        {
            // Same pattern as DeserializeException, keyed on IdentityKey=, so everything after
            // that marker up to the last non-line-break character becomes the key.
            var match = Regex.Match(responseContent, "^Status=(\\d+).*?(IdentityKey=(.*[^\\r\\n])|$)",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);

            return match.Success ? match.Groups[3].Value : string.Empty;
        }

        private async Task<HttpClient> GetClientAsync()
        {
            // The client name matches the one registered by the service collection extensions. The
            // base address comes from the provider and ends with '/', so the relative REST path is
            // appended to it instead of replacing its last segment.
            var client = _clientFactory.CreateClient("Velletec.Security.Authentication.Artifact.Client");
            client.BaseAddress = await _identityProviderUriProvider.GetAsync();
            return client;
        }

        private string GetDomainId() => _domainIdProvider.GetOrSystem();

    }
}
