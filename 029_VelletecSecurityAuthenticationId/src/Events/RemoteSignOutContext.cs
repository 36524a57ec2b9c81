using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Velletec.Security.Authentication.IdpWeb;

namespace Velletec.Security.Authentication.IdpWeb.Events
{
    /// <summary>State for the RemoteSignOut event.</summary>
    public class RemoteSignOutContext : RemoteAuthenticationContext<IdpWebOptions>
    {
        /// <summary>Creates a new context object.</summary>
        public RemoteSignOutContext(HttpContext context, AuthenticationScheme scheme, IdpWebOptions options) : base(context, scheme, options, new AuthenticationProperties()) { }

        /// <summary>If set, this specifies a URI to be applied as the post logout landing point when invoking the AuthenticationManager SignOutAsync from RemoteSignOutPath handling.</summary>
        public string PostLogoutRedirectUri { get; set; }
    }
}
