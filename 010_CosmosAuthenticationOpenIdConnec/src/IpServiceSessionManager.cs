/*
 * Makes sure the identity behind a signed-in user still exists at the identity provider, and
 * recreates it from the user's claims if it does not. EnsureSession runs only when the feature
 * check passes and both the identity-key and domain claims are present. It asks the provider's
 * ExistsIdentity endpoint whether the identity exists. If that call fails for any reason,
 * ReCreateIdentity gets a client-credentials token through the cached discovery document. It then
 * posts the mapped claims as key=value lines. Failures during recreation are logged and swallowed,
 * so the caller is never interrupted.
 */
using System.Net.Http.Headers;
using System.Security.Claims;
using IdentityModel.Client;
using Microsoft.Extensions.Configuration;
using Velletec.MetaService.Client.Abstractions;
using Velletec.Security.Authentication.Artifact.Client.Providers;
using Velletec.Security.Claims;
using Velletec.Security.Cryptography;
using Velletec.SysLog.Client.Abstractions;
using static Cosmos.DependencyInjection.IdentityWebExtensions;
using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;

namespace Cosmos.Authentication.OpenIdConnect;

/// <summary>
/// Manages session establishment for an identity, ensuring that a valid session exists in Ip Services.
/// </summary>
public class IpServiceSessionManager(
	IConfiguration configuration,
	IConfigurationManager configurationManager,
	IHttpClientFactory httpClientFactory,
	IDiscoveryCache discoveryCache,
	ISysLogger<IpServiceSessionManager> sysLogger,
	IIdentityProviderUriProvider identityProviderUriProvider)
	: IIpServiceSessionManager
{
	/// <summary>
	/// Each dependency is null-checked as the primary-constructor parameter is captured, so a
	/// missing service throws ArgumentNullException when the manager is constructed, not on first
	/// use.
	/// </summary>
	private readonly IConfiguration _configuration = configuration ??
	                                                 throw new ArgumentNullException(nameof(configuration));

	private readonly IConfigurationManager _configurationManager = configurationManager ??
	                                                               throw new ArgumentNullException(nameof(
		                                                               configurationManager));

	private readonly IHttpClientFactory _httpClientFactory =
		httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));

	private readonly IDiscoveryCache _discoveryCache = discoveryCache ??
	                                                   throw new ArgumentNullException(nameof(discoveryCache));

	private readonly ISysLogger<IpServiceSessionManager>
		_sysLogger = sysLogger ?? throw new ArgumentNullException(nameof(sysLogger));

	private readonly IIdentityProviderUriProvider _identityProviderUriProvider = identityProviderUriProvider ??
		throw new ArgumentNullException(nameof(identityProviderUriProvider));

	/// <summary>
	/// Maps common claim type URIs to security definition keys.
	/// </summary>
	private static readonly IReadOnlyDictionary<string, string> ClaimTypeToSecurityDefinitionMapping =
		new Dictionary<string, string>
		{
			["http://schemas.zaltaria.net/2013/03/identity/claims/domainid"] = "Domain",
			["domain_id"] = "Domain",
			["http://schemas.xmlsoap.org/ws/2005/05/identity/claims/surname"] = "LastName",
			["family_name"] = "LastName",
			["http://schemas.zaltaria.net/2013/03/identity/claims/personname"] = "PersonName",
			["name"] = "PersonName",
			["http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname"] = "FirstName",
			["given_name"] = "FirstName",
			["http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationmethod"] = "IdpMethod",
			["idp_method"] = "IdpMethod",
			["http://schemas.zaltaria.net/2013/03/identity/claims/ipsessionid"] = "IpSessionId",
			["idp_sid"] = "IpSessionId",
			["http://schemas.zaltaria.net/2013/03/identity/claims/levelofassurance"] = "LOA",
			["loa"] = "LOA",
			["http://schemas.zaltaria.net/2013/03/identity/claims/personid"] = "PersonId",
			["person_id"] = "PersonId",
			["http://schemas.zaltaria.net/2013/03/identity/claims/remoteipaddress"] = "UserHostAddress",
			["remote_ip_addr"] = "UserHostAddress",
			["http://schemas.xmlsoap.org/ws/2009/09/identity/claims/actor"] = "Actor",
			["sec_act"] = "Actor",
			["http://schemas.zaltaria.net/2013/03/identity/claims/tssuserid"] = "UserId",
			["tss_user_id"] = "UserId",
			["http://schemas.zaltaria.net/2013/03/identity/claims/runtimecontext"] = "RuntimeContext",
			["rt_ctx"] = "RuntimeContext",
			["/federationprofile"] = "FederationProfile",
			["federation_profile"] = "FederationProfile"
		};
	
	/// <inheritdoc />
	public async Task EnsureSession(ClaimsIdentity identity)
	{
		// The feature check builds its own service provider and may sleep one second between its
		// two attempts, so every EnsureSession call pays that cost. Any failure there yields
		// false, which makes this method do nothing.
		if (_configuration.UseIdentityWebAuthentication())
		{
			// Without an identity key or domain there is nothing to query, so the method returns
			// quietly instead of failing.
			if (!TryGetIdentityKey(identity, out var identityKey))
			{
				return;
			}

			if (!TryGetDomainId(identity, out var domain))
			{
				return;
			}

			var identityProviderUrl = await _identityProviderUriProvider.GetAsync();

			// The base address is set per call so that the relative REST paths used by
			// IdentityExists and ReCreateIdentity resolve against the provider URL.
			var httpClient = _httpClientFactory.CreateClient();
			httpClient.BaseAddress = identityProviderUrl;

			// The existence check goes out before any bearer token is set; only ReCreateIdentity
			// adds the token to this client.
			if (!await IdentityExists(httpClient, identityKey, domain))
			{
				try
				{
					await ReCreateIdentity(httpClient, identity);
				}
				catch (Exception ex)
				{
					// Errors are logged and not rethrown, so callers carry on even if the identity
					// could not be recreated.
					_sysLogger.LogError("Failed to recreate identity", ex);
				}
			}
		}
	}

	private static async Task<bool> IdentityExists(HttpClient httpClient, string identityKey, string domainId)
	{
		// Any exception, including a non-success status raised by EnsureSuccessStatusCode or a
		// network error, counts as "does not exist" and leads to recreation.
		try
		{
			var response = await httpClient.PostAsync($"REST/V1/IdentityProvider.aspx/ExistsIdentity/{identityKey}?domain={domainId}", null);
			response.EnsureSuccessStatusCode();
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	private async Task ReCreateIdentity(HttpClient httpClient, ClaimsIdentity identity)
	{
		// The claims are read again here because this method takes the identity itself, not the
		// values EnsureSession already extracted.
		if (!TryGetIdentityKey(identity, out var identityKey))
		{
			return;
		}

		if (!TryGetDomainId(identity, out var domain))
		{
			return;
		}

		// The body is plain text, one entry per line. For example, an identity with id_key "k1"
		// and given_name "Ann" gives "IdentityKey=k1" followed by "Property_FirstName=Ann". If
		// both the URI and short forms of a claim are present, both lines are written under the
		// same property name.
		var sb = new System.Text.StringBuilder();
		sb.AppendLine($"IdentityKey={identityKey}");

		foreach (var mapping in ClaimTypeToSecurityDefinitionMapping)
		{
			// Only the first claim of each type is sent; any further values of that type are
			// dropped.
			var claim = identity.FindFirst(mapping.Key);
			if (claim != null)
			{
				sb.AppendLine($"Property_{mapping.Value}={claim.Value}");
			}
		}

		// A new access token is requested for every recreation; nothing here caches it.
		var configurationReader = await _configurationManager.GetSystemReaderAsync();
		var accessToken = await GetIpServiceClientAccessToken(configurationReader);

		httpClient.SetBearerToken(accessToken);

		var response = await httpClient.PostAsync(
			$"REST/V1/IdentityProvider.aspx/ReCreateIdentity?domain={domain}", new StringContent(sb.ToString()));

		response.EnsureSuccessStatusCode();
	}

	private async Task<string> GetIpServiceClientAccessToken(IConfigurationReader configurationReader)
	{
		var ipServiceClientId =
			await configurationReader.GetStringAsync("Platform.IdentityWeb.Clients.IpServiceClient.Id");
		var ipServiceClientSecret =
			await configurationReader.GetStringAsync("Platform.IdentityWeb.Clients.IpServiceClient.Secret");

		// The stored secret is passed through Titan.Decrypt before it is sent to the token
		// endpoint.
		ipServiceClientSecret = Titan.Decrypt(ipServiceClientSecret);

		var httpClient = _httpClientFactory.CreateClient();
		var disco = await
			_discoveryCache.GetAsync().ConfigureAwait(false);

		// A failed discovery lookup throws, and EnsureSession's catch then logs it.
		if (disco.IsError)
		{
			throw new InvalidOperationException("Failed to retrieve discovery document");
		}

		var response = await httpClient.RequestClientCredentialsTokenAsync(new ClientCredentialsTokenRequest
		{
			Address = disco.TokenEndpoint,
			ClientId = ipServiceClientId,
			ClientSecret = ipServiceClientSecret,
			Scope = "IpServiceApi"
		}).ConfigureAwait(false);

		// Both a token error and a success response without a token throw
		// InvalidOperationException, so a blank token is never set as the bearer header.
		if (response.IsError)
		{
			throw new InvalidOperationException(
				$"Failed to retrieve access token for registration client: {response.Error}");
		}

		if (string.IsNullOrEmpty(response.AccessToken))
		{
			throw new InvalidOperationException(
				"Failed to retrieve access token for registration client");
		}

		return response.AccessToken;
	}

	private static bool TryGetIdentityKey(ClaimsIdentity identity, out string identityKey)
	{
		// The full URI claim type is checked before the short "id_key" form. When neither is
		// found, the key is set to an empty string and false is returned.
		if (identity.TryFindFirst("http://schemas.zaltaria.net/2013/03/identity/claims/identitykey", out var claim) ||
		    identity.TryFindFirst("id_key", out claim))
		{
			identityKey = claim.Value;
			return true;
		}

		identityKey = string.Empty;
		return false;
	}

	private static bool TryGetDomainId(ClaimsIdentity identity, out string domainId)
	{
		// Same lookup order as for the identity key: the URI form first, then "domain_id".
		if (identity.TryFindFirst("http://schemas.zaltaria.net/2013/03/identity/claims/domainid", out var claim) ||
		    identity.TryFindFirst("domain_id", out claim))
		{
			domainId = claim.Value;
			return true;
		}

		domainId = string.Empty;
		return false;
	}
}
