/*
 * Signs users in by redirecting the browser to an identity portal that returns a one-time
 * artifact. A challenge protects the authentication properties into a "state" query value, lets
 * event handlers add query parameters, and redirects. The portal then returns to CallbackPath with
 * state and artifact, which are checked, resolved to an identity token and turned into a
 * principal. Sign-out goes the other way: the browser is sent to the portal's logout page with a
 * callback carrying protected state. HandleRequestAsync catches that callback, and
 * portal-initiated logout, before the base class. Every state value is written and read through
 * Options.StateDataFormat.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using System.Security.Authentication;
using Velletec.Security.Authentication.Artifact.Client;
using Velletec.Security.Authentication.Artifact.Client.Providers;
using Velletec.Security.Authentication.IdpWeb.Events;
using Velletec.Security.Authentication.Principal;

namespace Velletec.Security.Authentication.IdpWeb
{
    /// <summary>
    /// Also implements sign-out, so SignOutAsync runs when this scheme is the target of a sign-out.
    /// </summary>
    public class IdpWebHandler : RemoteAuthenticationHandler<IdpWebOptions>, IAuthenticationSignOutHandler
    {
        protected HttpClient Backchannel => Options.Backchannel;

        protected new IdpWebEvents Events
        {
            get => (IdpWebEvents)base.Events;
            set => base.Events = value;
        }

        protected IServiceProvider ServiceProvider => Request.HttpContext.RequestServices;

        public IdpWebHandler(
            IOptionsMonitor<IdpWebOptions> options,
            ILoggerFactory logger,
            System.Text.Encodings.Web.UrlEncoder encoder,
            ISystemClock clock)
            : base(options, logger, encoder, clock)
        {
        }

        protected override Task<object> CreateEventsAsync()
            => Task.FromResult<object>(new IdpWebEvents());

        /// <summary>
        /// Handles remote sign out if the "idpaction=logout" query parameter is present.
        /// OR
        /// Handles SignOut callback if the SignOutCallbackPath is invoked.
        /// </summary>
        public override Task<bool> HandleRequestAsync()
        {
            // Checked first, on any path: a portal-initiated logout request is handled here and
            // never reaches the base callback handling.
            if (Request.Query.TryGetValue("idpaction", out var action) &&
                action == "logout")
            {
                return HandleRemoteSignOutAsync();
            }

            // This is the return leg of SignOutAsync, which put the protected state on this path's
            // query string.
            if (Request.Path.Equals(Options.SignedOutCallbackPath))
            {
                return HandleSignOutCallbackAsync();
            }

            return base.HandleRequestAsync();
        }

        private Task<bool> HandleSignOutCallbackAsync()
        {
            string? state = Request.Query["state"];

            // Only state produced by the same StateDataFormat can be recovered; anything else ends
            // the request with an exception rather than a redirect.
            var properties = Options.StateDataFormat.Unprotect(state);
            if (properties is null)
            {
                throw new AuthenticationException("The artifact state was missing or invalid.");
            }

            // Without a RedirectUri the request still counts as handled, and the response is left
            // empty.
            if (!string.IsNullOrEmpty(properties.RedirectUri))
            {
                Response.Redirect(properties.RedirectUri);
            }

            // This request shouldn't continue being processed.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Processes a remote sign out request by signing out of the configured sign out scheme.
        /// </summary>
        protected async Task<bool> HandleRemoteSignOutAsync()
        {
            // The content type is set only while headers can still change, the status is 200 and
            // no type has been chosen yet.
            if (!Context.Response.HasStarted &&
                Context.Response.StatusCode == StatusCodes.Status200OK &&
                string.IsNullOrEmpty(Context.Response.HttpContext.Response.ContentType))
            {
                Context.Response.HttpContext.Response.ContentType = "text/html; charset=utf-8";
            }

            await Context.SignOutAsync(Options.SignOutScheme);

            return true;
        }

        protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            // The default return address is the current URL without "uiculture".
            // HandleRemoteAuthenticateAsync adds it back from the callback query, for example
            // "/orders?id=5&uiculture=da" becomes "/orders?id=5". After this block RedirectUri is
            // never empty.
            if (string.IsNullOrEmpty(properties.RedirectUri))
            {
                var parameters = QueryHelpers.ParseQuery(Request.QueryString.ToString());
                parameters.Remove("uiculture");

                properties.RedirectUri = OriginalPathBase + OriginalPath + QueryString.Create(parameters);
            }

            // This must run before BuildChallengeUrlAsync protects the properties, so the
            // correlation id travels inside "state" and can be matched against the correlation
            // cookie on the callback.
            GenerateCorrelationId(properties);

            // The portal is told to return to the absolute form of CallbackPath.
            var authenticationRequest = await BuildChallengeUrlAsync(properties, BuildRedirectUri(Options.CallbackPath));

            var redirectContext = new RedirectContext<IdpWebOptions>(Context, Scheme, Options, properties, authenticationRequest);
            await Events.RedirectToAuthorizationEndpoint(redirectContext);
        }

        /// <summary>
        /// Constructs a challenge url.
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="redirectUri"></param>
        /// <returns>The challenge url.</returns>
        protected async Task<string> BuildChallengeUrlAsync(AuthenticationProperties properties, string redirectUri)
        {
            var parametersContext = new ChallengeUrlParametersContext(Context, Scheme, Options, properties);
            // Handlers fill the case-insensitive Parameters dictionary. "state" and "idpTarget"
            // are written afterwards, so a handler's values for those keys are replaced.
            await Events.ChallengeUrlParameters(parametersContext);

            var parameters = parametersContext.Parameters;

            parameters["state"] = Options.StateDataFormat.Protect(properties);
            parameters["idpTarget"] = redirectUri;

            // With the defaults from post-configuration, this asks configuration for the portal
            // address and can throw if none is set.
            var authenticationEndpoint = await Options.AuthenticationEndpointFactory.Invoke(ServiceProvider);

            // Each parameter is URL-encoded and appended with "?" or "&", depending on whether the
            // endpoint already has a query.
            return QueryHelpers.AddQueryString(authenticationEndpoint, parameters);
        }

        protected override async Task<HandleRequestResult> HandleRemoteAuthenticateAsync()
        {
            var query = Request.Query;

            var state = query["state"];
            // Unreadable or missing state fails without properties, because there are none to
            // return.
            var properties = Options.StateDataFormat.Unprotect(state);

            if (properties is null)
            {
                return HandleRequestResult.Fail("The artifact state was missing or invalid.");
            }

            // Anti-forgery
            if (!ValidateCorrelationId(properties))
            {
                // The diagnostics start from the state's items. Cookie names are added with their
                // values redacted, while query values are recorded as they are.
                var diagnosticData = new Dictionary<string, string>(properties.Items);
                foreach (var cookie in Request.Cookies)
                {
                    diagnosticData.Add("CookieName: " + cookie.Key, "CookieValue: [redacted]");
                }

                foreach (var queryParameter in Request.Query)
                {
                    diagnosticData.Add("QueryParameterName: " + queryParameter.Key, $"QueryValue: {queryParameter.Value}");
                }

                var ex = new AuthenticationFailureException("Correlation failed.");
                foreach (var item in diagnosticData)
                {
                    ex.Data.Add(item.Key, item.Value);
                }

                Logger.LogError(ex, "Correlation failed.");

                return HandleRequestResult.Fail("Correlation failed.", properties);
            }

            // The artifact is the one-time code the portal adds to the callback; without it there
            // is nothing to resolve.
            var artifact = query["artifact"];
            if (StringValues.IsNullOrEmpty(artifact))
            {
                return HandleRequestResult.Fail("Artifact was not found.", properties);
            }

            // The resolver comes from a factory called with the request's services, so it can be
            // scoped per request. Post-configuration normally sets both the parameters and the
            // factory.
            var resolveParameters = Options.ResolveArtifactParameters ?? new ResolveArtifactParameters();

            var artifactResolver = resolveParameters.ResolverFactory?.Invoke(ServiceProvider);
            if (artifactResolver is null)
            {
                return HandleRequestResult.Fail(
                    new InvalidOperationException("No artifact resolver available."),
                    properties);
            }

            IIdentityToken idpResult;
            try
            {
                idpResult = await artifactResolver.ResolveAsync(artifact!);
            }
            catch (Exception ex)
            {
                // Resolver failures become a failed result carrying the properties, not an
                // unhandled exception.
                return HandleRequestResult.Fail(ex, properties);
            }

            // Store identity token in the authentication properties.
            var tokens = new List<AuthenticationToken>()
            {
                new AuthenticationToken { Name = "IdentityKey", Value = idpResult.IdentityKey },
            };

            // The identity key is saved in the properties, so it is kept in the ticket and can
            // later be read by the name "IdentityKey".
            properties.StoreTokens(tokens);

            var createParameters = Options.CreatePrincipalParameters ?? new CreatePrincipalParameters();

            var principalCreator = createParameters.CreatorFactory?.Invoke(ServiceProvider);
            if (principalCreator is null)
            {
                return HandleRequestResult.Fail(
                    new InvalidOperationException("No principal creator available."),
                    properties);
            }

            try
            {
                var principal = await principalCreator.CreateAsync(idpResult, createParameters, ClaimsIssuer);

                // RedirectUri is non-empty here because HandleChallengeAsync filled it, so the
                // culture chosen at the portal can be added back to the return address.
                if (query.TryGetValue("uiculture", out var uiCulture) &&
                    !string.IsNullOrEmpty(uiCulture!))
                {
                    properties.RedirectUri = QueryHelpers.AddQueryString(properties.RedirectUri!, "uiculture", uiCulture!);
                }

                return HandleRequestResult.Success(new AuthenticationTicket(principal, properties, ClaimsIssuer));
            }
            catch (Exception ex)
            {
                return HandleRequestResult.Fail(ex, properties);
            }
        }

        /// <summary>
        /// Perform a SignOut operation.
        /// ALL local events are handled by the main IdpWebHandler.
        /// </summary>
        /// <param name="properties"></param>
        public async Task SignOutAsync(AuthenticationProperties? properties)
        {
            // It could be a 'known' remote signout scheme, so we don't have to construct the config. (And it lets us avoid some metadata retrieval issues.)
            var resolvedTarget = ResolveTarget(Options.ForwardSignOut);
            // With a forward target configured, sign-out is delegated entirely and the portal is
            // not contacted.
            if (resolvedTarget != null)
            {
                await Context.SignOutAsync(resolvedTarget, properties);
            }
            else
            {
                properties ??= new AuthenticationProperties();

                // The return address is chosen in this order: the caller's RedirectUri, then an
                // "idpTarget" item, then SignedOutRedirectUri. Values starting with "/" are made
                // absolute.
                if (string.IsNullOrEmpty(properties.RedirectUri))
                {
                    var idpTarget = properties.GetString("idpTarget");
                    if (!string.IsNullOrEmpty(idpTarget))
                    {
                        properties.RedirectUri = BuildRedirectUriIfRelative(idpTarget);
                    }
                    else
                    {
                        properties.RedirectUri = BuildRedirectUriIfRelative(Options.SignedOutRedirectUri);
                    }
                }

                var signedOutUri = await Options.SignOutEndpointFactory.Invoke(ServiceProvider);

                if (!string.IsNullOrEmpty(properties.RedirectUri))
                {
                    var returnTo = BuildRedirectUriIfRelative(Options.SignedOutCallbackPath);
                    var state = Options.StateDataFormat.Protect(properties);
                    returnTo = QueryHelpers.AddQueryString(returnTo, "state", state);

                    signedOutUri = QueryHelpers.AddQueryString(signedOutUri, "idpTarget", returnTo);
                }

                Response.Redirect(signedOutUri);
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Only values beginning with "/" get scheme,
        /// host and path base added; absolute URLs and other relative forms pass through as they
        /// are.
        /// </summary>
        private string BuildRedirectUriIfRelative(string? uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return uri!;
            }

            if (!uri.StartsWith("/", StringComparison.Ordinal))
            {
                return uri;
            }

            return BuildRedirectUri(uri);
        }
    }
}
