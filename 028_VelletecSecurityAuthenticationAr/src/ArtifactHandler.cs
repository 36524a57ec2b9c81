using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Artifact.Client
{
    /// <summary>
    /// Represents a delegating handler used to request an artifact.
    /// </summary>
    public class ArtifactHandler : DelegatingHandler
    {
        /// <summary>
        /// Never null after construction; missing options fall back to the defaults.
        /// </summary>
        private readonly ArtifactHandlerOptions _options;
        private readonly IArtifactCreator _artifactCreator;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArtifactHandler"/> class.
        /// </summary>
        /// <param name="artifactCreator">
        /// The artifact creator used to request artifacts.
        /// </param>
        /// <param name="options">
        /// The artifact handler options.
        /// </param>
        public ArtifactHandler(IArtifactCreator artifactCreator, ArtifactHandlerOptions options = default)
        {
            _artifactCreator = artifactCreator ?? throw new ArgumentNullException(nameof(artifactCreator));
            _options = options ?? new ArtifactHandlerOptions();
        }

        /// <inheritdoc/>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, 
            CancellationToken cancellationToken)
        {
            // With OverrideCurrent false, an existing Authorization header with a non-empty scheme
            // is kept and no artifact is requested.
            if (_options.OverrideCurrent || string.IsNullOrEmpty(request.Headers.Authorization?.Scheme))
            {
                // A fresh artifact is created for every request that needs one; artifacts are not
                // cached or reused here.
                var artifact = await _artifactCreator.CreateAsync();
                request.Headers.Authorization = new AuthenticationHeaderValue(_options.AuthenticationScheme, artifact);
            }

            // The request is forwarded even when the header was left unchanged.
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
