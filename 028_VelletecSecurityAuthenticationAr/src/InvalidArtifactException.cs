using Velletec.Security.Authentication;
using System;

namespace Velletec.Security.Authentication.Artifact.Client
{
    /// <summary>
    /// The exception that is thrown when the artifact is invalid.
    /// </summary>
    public class InvalidArtifactException: Exception
    {
        /// <summary>
        /// Also used when a null or empty message is passed to the other constructor.
        /// </summary>
        private const string DefaultMessage = "Invalid artifact.";

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidArtifactException"/> class.
        /// </summary>
        /// <param name="artifact">The invalid artifact.</param>
        /// <param name="domainId">The identification of the domain the artifact was created in.</param>
        public InvalidArtifactException(string artifact, string domainId = default) : 
            this(DefaultMessage, artifact, domainId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidArtifactException"/> class.
        /// </summary>
        /// <param name="message">The message the describes the error.</param>
        /// <param name="artifact">The invalid artifact.</param>
        /// <param name="domainId">The identification of the domain the artifact was created in.</param>
        public InvalidArtifactException(string message, string artifact, string domainId = default) :
            base(string.IsNullOrEmpty(message) ? DefaultMessage : message)
        {
            Artifact = artifact;
            DomainId = domainId;
        }

        /// <summary>
        /// Gets the invalid artifact.
        /// </summary>
        public string Artifact { get; }

        /// <summary>
        /// Gets the identification of the domain the artifact was created in.
        /// </summary>
        public string DomainId { get; }
    }
}
