using System;

namespace Velletec.Security.Authentication.Artifact.Client
{
    /// <summary>
    /// Represents options for the artifact handler.
    /// </summary>
    public class ArtifactHandlerOptions
    {
        /// <summary>
        /// The setter rejects null or empty values, so the scheme is never empty when the header is
        /// built.
        /// </summary>
        private string _authenticationScheme = "Artifact";

        /// <summary>
        /// Gets or sets a value indicating if the authentication header should be 
        /// overridden even if if already exists in the request.
        /// </summary>
        /// <remarks>
        /// The default value is <see langword="true"/>.
        /// </remarks>
        public bool OverrideCurrent { get; set; } = true;

        /// <summary>
        /// Gets or sets How the artifact is to be transfered in the authorization header.
        /// </summary>
        /// <remarks>
        /// The default value is "Artifact".
        /// </remarks>
        /// <exception cref="ArgumentException">
        /// The authentication scheme cannot be null or empty.
        /// </exception>
        public string AuthenticationScheme
        {
            get => _authenticationScheme;
            set
            {
                // An empty scheme would make AuthenticationHeaderValue throw later, on every
                // outgoing request; rejecting it here moves the failure to configuration time.
                if (string.IsNullOrEmpty(value)) throw new 
                    ArgumentException("The authentication scheme cannot be null or empty.", 
                        nameof(AuthenticationScheme));

                _authenticationScheme = value;
            }
        }
    }
}
