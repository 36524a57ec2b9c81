using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Velletec.Security.Authentication.Artifact.Client;
using Velletec.Security.Authentication.IdpWeb.Events;
using Velletec.Security.Authentication.Principal;

namespace Velletec.Security.Authentication.IdpWeb
{
    /// <summary>
    /// Configuration options for <see cref="IdpWebHandler"/>.
    /// </summary>
    public class IdpWebOptions : RemoteAuthenticationOptions
    {
        /// <summary>
        /// Parameters used to resolve the artifact.
        /// </summary>
        public ResolveArtifactParameters ResolveArtifactParameters { get; set; } = new();

        public CreatePrincipalParameters CreatePrincipalParameters { get; set; } = new();

        public IdpWebOptions()
        {
            // Issuer stamped on the claims and on the ticket.
            ClaimsIssuer = "WelfareIDP";

            CallbackPath = new PathString("/signin-artifact");
            SignedOutCallbackPath = new PathString("/signout-callback-artifact");
            RemoteSignOutPath = new PathString("/signout-artifact");
        }

        /// <summary>
        /// Gets or sets the URI where the client will be redirected to authenticate.
        /// </summary>
        public string AuthenticationEndpoint
        {
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // An empty value clears the factory, so post-configure falls back to looking
                    // up the address from runtime configuration.
                    AuthenticationEndpointFactory = null;
                }
                else
                {
                    // Captures the value once, and every request gets this fixed endpoint.
                    AuthenticationEndpointFactory = _ => Task.FromResult(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the URI where the client will be redirected to authenticate.
        /// </summary>
        public Func<IServiceProvider, Task<string?>> AuthenticationEndpointFactory { get; set; } = default!;

        /// <summary>
        /// Gets or sets the URI where the client could sign out.
        /// </summary>
        public string? SignOutEndpoint
        {
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SignOutEndpointFactory = null;
                }
                else
                {
                    // Same rule as AuthenticationEndpoint: empty means the address is looked up at
                    // runtime.
                    SignOutEndpointFactory = _ => Task.FromResult(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the URI where the client could sign out.
        /// </summary>
        public Func<IServiceProvider, Task<string?>> SignOutEndpointFactory { get; set; } = default!;

        /// <summary>
        /// Gets or sets the URI where the client will be redirected to exchange artifact to assertion.
        /// </summary>
        public string? TokenEndpoint { get; set; }

        /// <summary>
        /// Gets or sets the request path within the application's base path where the remote sign out.
        /// The default value is "/signout-artifact".
        /// </summary>
        public PathString RemoteSignOutPath { get; set; }

        /// <summary>
        /// Gets or sets the request path within the application's base path where the signed out callback is invoked.
        /// The default value is "/signout-callback-artifact".
        /// This must match at the callback url for the IDP
        /// </summary>
        public PathString SignedOutCallbackPath { get; set; }

        /// <summary>
        /// Gets or sets where to redirect back to after global sign out has been performed.
        /// This must match at least one of the Reply Urls for the IDP's Network ID Service.
        /// </summary>
        public string? SignedOutRedirectUri { get; set; }

        /// <summary>
        /// Sign Out scheme
        /// </summary>
        public string? SignOutScheme { get; set; }

        /// <summary>
        /// The actor (format "{domainId} {userOrGroupId}") used to authenticate to the target domain.
        /// </summary>
        public string? Actor { get; set; }

        /// <summary>
        /// Meta domain model (Meta_Domain.Id) of the target domain.
        /// </summary>
        public string? DomainId { get; set; }

        /// <summary>
        /// The federation profile value to use.
        /// </summary>
        public string? FederationProfile { get; set; }

        /// <summary>
        /// The identification method to use.
        /// </summary>
        public string? Method { get; set; }

        /// <summary>
        /// Gets or sets the type used to secure data handled by the middleware.
        /// </summary>
        public ISecureDataFormat<AuthenticationProperties> StateDataFormat { get; set; } = default!;

        /// <summary>
        /// Gets or sets the <see cref="IdpWebEvents"/> used to handle authentication events.
        /// </summary>
        public new IdpWebEvents Events
        {
            get => (IdpWebEvents)base.Events;
            set => base.Events = value;
        }
    }
}
