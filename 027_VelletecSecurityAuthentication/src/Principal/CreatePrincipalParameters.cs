/*
 * Per-call settings for principal creation: the claim actions, how to obtain a creator and a
 * claims provider, and the authentication, name and role claim types or the functions that compute
 * them per token.
 */
using System;
using Velletec.Security.Authentication.Claims;

namespace Velletec.Security.Authentication.Principal
{
    public class CreatePrincipalParameters
    {
        /// <summary>
        /// Each instance starts with its own DefaultClaimActionCollection; the property is
        /// get-only, so callers edit the collection in place.
        /// </summary>
        public ClaimActionCollection ClaimActions { get; } = new DefaultClaimActionCollection();

        public CreatePrincipalParameters(IPrincipalCreator creator = null)
        {
            Creator = creator;
        }

        public IPrincipalCreator Creator
        {
            // This write-only setter wraps a fixed creator in a factory that ignores the service
            // provider, and a null value clears the factory.
            set => CreatorFactory = value == null
                ? null
                : _ => value;
        }

        public Func<IServiceProvider, IPrincipalCreator> CreatorFactory { get; set; }

        public IClaimsProvider ClaimsProvider
        {
            set => ClaimsProviderFactory = value == null
                ? null
                : _ => value;
        }

        public Func<IServiceProvider, IClaimsProvider> ClaimsProviderFactory { get; set; }

        public string AuthenticationType { get; set; }

        public Func<IIdentityToken, string, string> AuthenticationTypeRetriever { get; set; }

        public string NameClaimType { get; set; }

        public Func<IIdentityToken, string, string> NameClaimTypeRetriever { get; set; }

        public string RoleClaimType { get; set; }

        public Func<IIdentityToken, string, string> RoleClaimTypeRetriever { get; set; }
    }
}
