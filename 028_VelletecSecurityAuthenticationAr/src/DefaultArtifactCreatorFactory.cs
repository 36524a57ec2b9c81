using Velletec.MetaService.Client.Abstractions;
using Velletec.Security.Authentication.Artifact.Client.Providers;
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Security.Cryptography;

namespace Velletec.Security.Authentication.Artifact.Client
{
    /// <summary>
    /// Stateless apart from shared dependencies; each Create call returns a new creator bound to
    /// the given key provider.
    /// </summary>
    internal class DefaultArtifactCreatorFactory : IArtifactCreatorFactory
    {
        private readonly IHttpClientFactory _clientFactory;
        private readonly IIdentityProviderUriProvider _identityProviderUriProvider;
        private readonly IConfigurationDomainIdProvider _domainIdProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultArtifactCreatorFactory"/> class.
        /// </summary>
        /// <param name="clientFactory">
        /// The HTTP client factory that will be user to create a client to 
        /// execute a request on the Identity Provider.
        /// </param>
        /// <param name="identityProviderUriProvider">
        /// Provides Uri of the Identity Provider.
        /// </param>
        /// <param name="domainIdProvider">
        /// The DomainId to ust when calling the Identity Provider
        /// </param>
        public DefaultArtifactCreatorFactory(IHttpClientFactory clientFactory, 
            IIdentityProviderUriProvider identityProviderUriProvider,
            IConfigurationDomainIdProvider domainIdProvider = default)
        {
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            _identityProviderUriProvider = identityProviderUriProvider ?? throw new ArgumentNullException(nameof(identityProviderUriProvider));
            // Same fallback as in DefaultArtifactCreator, so creators built by this factory send
            // no domain when none is configured.
            _domainIdProvider = domainIdProvider ?? NullConfigurationDomainIdProvider.Instance;
        }

        /// <inheritdoc/>
        public IArtifactCreator Create(IIdentityKeyProvider identityKeyProvider) =>
            new DefaultArtifactCreator(identityKeyProvider, 
                _clientFactory, _identityProviderUriProvider, _domainIdProvider);
    }
}
