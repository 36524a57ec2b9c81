using Velletec.MetaService.Client.Abstractions;
using Velletec.Security.Authentication.Artifact.Client.Providers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace Velletec.Security.Authentication.Artifact.Client
{
    /// <summary>
    /// Represents a default implementation of artifact creator.
    /// </summary>
    public class DefaultArtifactCreator: IArtifactCreator
    {
        private readonly IIdentityProviderUriProvider _identityProviderUriProvider;
        private readonly IIdentityKeyProvider _identityKeyProvider;
        private readonly IHttpClientFactory _clientFactory;
        private readonly IConfigurationDomainIdProvider _domainIdProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultArtifactCreator"/> class.
        /// </summary>
        /// <param name="clientFactory">
        /// The HTTP client factory that will be user to create a client to 
        /// execute a request on the Identity Provider.
        /// </param>
        /// <param name="identityProviderUri">
        /// The Uri of the identity provider.
        /// </param>
        /// <param name="domainIdProvider">
        /// The identification of the domain containing identities.
        /// </param>
        public DefaultArtifactCreator(IIdentityKeyProvider identityKeyProvider, IHttpClientFactory clientFactory, 
            Uri identityProviderUri, IConfigurationDomainIdProvider domainIdProvider = default)
            : this(identityKeyProvider, clientFactory,
                new IdentityProviderUriProvider(identityProviderUri), domainIdProvider)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultArtifactCreator"/> class.
        /// </summary>
        /// <param name="clientFactory">
        /// The HTTP client factory that will be user to create a client to 
        /// execute a request on the Identity Provider.
        /// </param>
        /// <param name="identityProviderUriProvider">
        /// The provider of the identity provider Uri.
        /// </param>
        /// <param name="domainIdProvider">
        /// The identification of the domain containing identities.
        /// </param>
        public DefaultArtifactCreator(IIdentityKeyProvider identityKeyProvider, IHttpClientFactory clientFactory,
            IIdentityProviderUriProvider identityProviderUriProvider, IConfigurationDomainIdProvider domainIdProvider = default)
        {
            _identityKeyProvider = identityKeyProvider ?? throw new ArgumentNullException(nameof(identityKeyProvider));
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            _identityProviderUriProvider = identityProviderUriProvider ?? 
                throw new ArgumentNullException(nameof(identityProviderUriProvider));
            // Without a domain id provider, the null provider is used and no domain query string
            // is added.
            _domainIdProvider = domainIdProvider ?? NullConfigurationDomainIdProvider.Instance;
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<string>> CreateManyAsync(int numberOfArtifacts)
        {
            // Zero or negative counts are rejected before any network call.
            if (numberOfArtifacts < 1) throw new ArgumentException("The number of artifacts cannot be less then one.", 
                nameof(numberOfArtifacts));

            // The key is read on every call, so a provider can return a different key each time.
            var identityKey = _identityKeyProvider.Get();
            if (string.IsNullOrEmpty(identityKey))
                throw new InvalidOperationException("Cannot create artifact(s) due to the identity key is null or empty.");

            var client = await GetClientAsync();
            // The domain id is URL-encoded because it goes into a query string; the identity key
            // and count are placed in the path as they are.
            var domainQueryString = TryGetDomainId(out var domainId) ? $"?domain={HttpUtility.UrlEncode(domainId)}" : string.Empty;
            // The path is relative and has no leading slash, so it is resolved under the base
            // address; the URI provider always ends that address with '/'.
            var uri = new Uri($"REST/V1/IdentityProvider.aspx/CreateArtifact/{identityKey}/{numberOfArtifacts}{domainQueryString}",
                UriKind.Relative);

            var response = await client.PostAsync(uri, default);

            // A 400 with a Status= body becomes an HttpRequestException carrying the server's
            // message. Any other 400 body falls through to EnsureSuccessStatusCode.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var match = Regex.Match(await response.Content.ReadAsStringAsync(),
                    "^Status=(\\d+).*?(Message=(.*[^\\r\\n])|$)",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);

                if (match.Success)
                {
                    // Group 3 is empty when the body has no Message= part, so the exception
                    // message can be empty.
                    throw new HttpRequestException(match.Groups[3].Value, default, HttpStatusCode.BadRequest);
                }
            }

            response.EnsureSuccessStatusCode();

            return Deserialize(await response.Content.ReadAsStreamAsync());
        }

        private async Task<HttpClient> GetClientAsync()
        {
            // The client name must match the one registered in the service collection extensions.
            var client = _clientFactory.CreateClient("Velletec.Security.Authentication.Artifact.Client");
            // The base address is set on every client created, because clients from
            // IHttpClientFactory start without one.
            client.BaseAddress = await _identityProviderUriProvider.GetAsync();
            return client;
        }

        private static IEnumerable<string> Deserialize(Stream stream)
        {
            var artifacts = new List<string>();

            using var streamReader = new StreamReader(stream);
            // Lines without an Artifact_n= entry, such as a Status line, are skipped. An empty
            // response gives an empty list.
            for (var line = streamReader.ReadLine(); line != default; line = streamReader.ReadLine())
            {
                // Only the value after the first '=' is kept. For "Artifact_1=abc=" the artifact
                // is "abc=".
                var match = Regex.Match(line, "(Artifact_\\d+)=(.*)");
                if (match.Success)
                {
                    var artifact = match.Groups[2].Value;
                    artifacts.Add(artifact);
                }
            }

            return artifacts;
        }

        private bool TryGetDomainId(out string domainId) => _domainIdProvider.TryGet(out domainId);
    }
}
