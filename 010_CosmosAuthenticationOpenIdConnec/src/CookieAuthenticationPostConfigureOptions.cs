using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Cosmos.Authentication.OpenIdConnect;

/// <summary>
/// Implements the IPostConfigureOptions interface for CookieAuthenticationOptions providing OIDC Validate Principal handling and
/// setting consistent cookie properties.
/// </summary>
/// <remarks>The purpose of this class is to add logic to the CookieAuthentication such that whenever principal validation is done,
/// the access token stored in the principal is checked to see if it has expired and, if so, a call is made to the
/// identity provider to get a new access token. If the refresh token is no longer valid, the user is signed out.</remarks>
internal class CookieAuthenticationPostConfigureOptions : IPostConfigureOptions<CookieAuthenticationOptions>
{
	private readonly IOpenIdConnectApiClient _openIdConnectApiClient;
	private readonly OidcConfigurationHelper _configurationHelper;

	/// <summary>
	/// Constructor used to inject dependencies.
	/// </summary>
	public CookieAuthenticationPostConfigureOptions(IOpenIdConnectApiClient openIdConnectApiClient, OidcConfigurationHelper configurationHelper)
	{
		ArgumentNullException.ThrowIfNull(openIdConnectApiClient, nameof(openIdConnectApiClient));
		ArgumentNullException.ThrowIfNull(configurationHelper, nameof(configurationHelper));

		_openIdConnectApiClient = openIdConnectApiClient;
		_configurationHelper = configurationHelper;
	}

	/// <summary>
	/// Configures the authentication options for cookies and sets up event handlers for cookie validation logic.
	/// </summary>
	public void PostConfigure(string? name, CookieAuthenticationOptions options)
	{
		// A null name means all named instances. Any other name is left unchanged, so only the
		// "WESECookie" scheme gets this setup.
		if (name != null && name != "WESECookie")
		{
			return;
		}

		// Set the same site mode to Lax (the default) to allow the cookie to be sent on top-level navigation
		options.Cookie.SameSite = SameSiteMode.Lax;

		// The cookie must be non-persistent
		options.Cookie.MaxAge = null;

		// Keeps any event object that was already configured, but the validate-principal handler
		// is always replaced.
		options.Events ??= new CookieAuthenticationEvents();

		options.Events.OnValidatePrincipal = async context =>
		{
			// A new handler is created on each validation. It shares the injected client and
			// helper.
			var renewAccessTokenHandler = new AccessTokenExpirationHandler(_openIdConnectApiClient, _configurationHelper);

			try
			{
				// The cookie is issued again only when the tokens changed, so that the new token
				// values are saved in the cookie.
				if (await renewAccessTokenHandler.RenewAccessTokenIfNeeded(context.Properties) && context.Principal != null)
				{
					// The access token has been renewed and the principal must be updated with the new values.
					// If the refresh token has expired and responded to with an exception, the user will be signed out.
					await context.HttpContext.SignInAsync("WESECookie", context.Principal, context.Properties);
				}
			}
			catch (Microsoft.IdentityModel.Protocols.OpenIdConnect.OpenIdConnectProtocolException ex)
			{
				// Compares the exact exception message. Any other protocol error is rethrown and
				// fails the request.
				if (ex.Message == "invalid_grant")
				{
					// The refresh token has expired -- remove the cookie such that a sign-in will be initiated
					context.RejectPrincipal();
					await context.HttpContext.SignOutAsync("WESECookie");
				}
				else
				{
					throw;
				}
			}
		};
	}
}
