using Microsoft.AspNetCore.Authentication;
using Velletec.Security.Authentication.IdpWeb;
using Velletec.Security.Authentication.IdpWeb.Extensions;
using System.Threading.Tasks;

namespace Velletec.Security.Authentication.IdpWeb.Events
{
    /// <summary>Default implementation of <see cref="RemoteAuthenticationEvents"/>.</summary>
    public class IdpWebEvents : RemoteAuthenticationEvents
    {
        /// <summary>Gets or sets the function that is invoked when the ChallengeUrlParameters method is invoked.</summary>
        public System.Func<ChallengeUrlParametersContext, Task> OnChallengeUrlParameters { get; set; } = (context) =>
        {
            // Each setting is read with GetValue from the query parameter, then the cookie, then
            // the option selector; the parameter and cookie names are passed separately because
            // they can differ.
            context.Actor = context.GetValue(IdpWebParametersNames.Actor, IdpWebCookieNames.Actor, (options) => options.Actor);
            context.FederationProfile = context.GetValue(IdpWebParametersNames.FederationProfile, IdpWebCookieNames.FederationProfile, (options) => options.FederationProfile);
            context.DomainId = context.GetValue(IdpWebParametersNames.MetaDomain, IdpWebCookieNames.MetaDomain, (options) => options.DomainId);
            context.Method = context.GetValue(IdpWebParametersNames.Method, IdpWebCookieNames.Method, (options) => options.Method);
            // Query values not already in Parameters are copied through, so the settings written
            // above keep their values instead of being overwritten by a raw query entry of the
            // same key.
            foreach (var pair in context.Request.Query)
            {
                if (!context.Parameters.ContainsKey(pair.Key)) context.SetString(pair.Key, pair.Value);
            }
            return Task.CompletedTask;
        };

        /// <summary>Gets or sets the function that is invoked when the RedirectToAuthorizationEndpoint method is invoked.</summary>
        public System.Func<RedirectContext<IdpWebOptions>, Task> OnRedirectToAuthorizationEndpoint { get; set; } = (context) =>
        {
            // Replacing this delegate takes over the redirect; a replacement that does not
            // redirect leaves the challenge response without one.
            context.Response.Redirect(context.RedirectUri);
            return Task.CompletedTask;
        };

        /// <summary>Invoked when the user is being challenged to sign-in in via IdpWeb.</summary>
        public virtual Task ChallengeUrlParameters(ChallengeUrlParametersContext context) => OnChallengeUrlParameters(context);
        /// <summary>Invoked when redirect non-ajax requests to the AuthorizationEndpoint.</summary>
        public virtual Task RedirectToAuthorizationEndpoint(RedirectContext<IdpWebOptions> context) => OnRedirectToAuthorizationEndpoint(context);
    }
}
