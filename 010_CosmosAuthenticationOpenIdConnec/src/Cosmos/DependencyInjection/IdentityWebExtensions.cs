using Cosmos.Authentication.OpenIdConnect;
using IdentityModel.Client;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Polly;
using Polly.Extensions.Http;
using Velletec.MetaService.Client;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Options;
using Velletec.Runtime;
using Velletec.Security.Authentication.Artifact.Client;
using Velletec.Security.Principal.AspNetCore;
using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;

namespace Cosmos.DependencyInjection;

/// <summary>
/// Provides extension methods for the AuthenticationBuilder class to add post-login OIDC Authentication and Cookie
/// management.
/// </summary>
public static class IdentityWebExtensions
{
	/// <summary>
	/// Adds post-login OpenIdConnect authentication to the specified authentication builder using default options.
	/// </summary>
	/// <param name="builder">The authentication builder to which OpenIdConnect authentication will be added. Cannot be null.</param>
	/// <returns>An AuthenticationBuilder instance that includes OpenIdConnect authentication support.</returns>
	public static AuthenticationBuilder AddIdentityWeb(this AuthenticationBuilder builder)
	{
		// Uses the library's default OpenID Connect scheme name and applies no extra option
		// changes.
		return builder.AddIdentityWeb(OpenIdConnectDefaults.AuthenticationScheme, _ => { });
	}

	/// <summary>
	/// Adds post-login OpenIdConnect authentication to the specified authentication builder using the default scheme and
	/// the provided configuration options.
	/// </summary>
	/// <remarks>This method simplifies the configuration of post-login OpenIdConnect authentication by
	/// using the default scheme. For more advanced scenarios, consider using an overload that allows specifying a custom
	/// authentication scheme.</remarks>
	/// <param name="builder">The authentication builder to which OpenIdConnect authentication will be added. Cannot be null.</param>
	/// <param name="configureOptions">A delegate that configures the OpenIdConnect options. Cannot be null.</param>
	/// <returns>An AuthenticationBuilder instance that includes the configured OpenIdConnect authentication handler.</returns>
	public static AuthenticationBuilder AddIdentityWeb(this AuthenticationBuilder builder,
		Action<OpenIdConnectOptions> configureOptions)
	{
		return builder.AddIdentityWeb(OpenIdConnectDefaults.AuthenticationScheme, configureOptions);
	}

	/// <summary>
	/// Adds post-login OpenIdConnect authentication to the specified authentication builder using the provided
	/// scheme and options.
	/// </summary>
	/// <param name="builder">The authentication builder to which OpenIdConnect authentication will be added. Cannot be null.</param>
	/// <param name="authenticationScheme">The name of the authentication scheme to use for OpenIdConnect. Cannot be null or empty.</param>
	/// <param name="configureOptions">A callback that configures the OpenIdConnect options for the authentication middleware. Cannot be null.</param>
	/// <returns>An AuthenticationBuilder instance that includes OpenIdConnect authentication with the specified configuration.</returns>
	public static AuthenticationBuilder AddIdentityWeb(this AuthenticationBuilder builder, string authenticationScheme,
		Action<OpenIdConnectOptions> configureOptions)
	{
		ArgumentNullException.ThrowIfNull(builder);

		// register minimal services needed to create an artifact
		builder.Services.AddRuntimeInformation();
		builder.Services.AddArtifactCreator();
		builder.Services.AddPrincipalProviderInAspNetCore();

		// register services required to handle authentication where tokens stored in the cookies triggers renewal of the token flow
		builder.Services.AddTransient<OidcConfigurationHelper>();
		// Typed client used for refresh token exchanges. Transient HTTP errors (5xx, 408 and
		// network failures) are retried three times, after 0.5 s, 1 s and 3 s. After the last
		// failure the error reaches the caller.
		builder.Services.AddHttpClient<IOpenIdConnectApiClient, OpenIdConnectApiClient>()
			.AddPolicyHandler((provider, request) => HttpPolicyExtensions
				.HandleTransientHttpError()
				.WaitAndRetryAsync(new[]
					{
						TimeSpan.FromMilliseconds(500),
						TimeSpan.FromSeconds(1),
						TimeSpan.FromSeconds(3)
					},
					(outcome, timespan, retryAttempt, _) =>
					{
						// The logger is resolved on each retry and falls back to a null logger, so
						// a missing logging registration never stops the retry.
						var logger = provider.GetService<ILogger<OpenIdConnectApiClient>>()
						             ?? NullLogger<OpenIdConnectApiClient>.Instance;
						logger.LogWarning(outcome.Exception,
							"The API call to {API} failed. Delaying for {Delay}ms, then making retry {Retry}.",
							request.RequestUri?.AbsolutePath, timespan.TotalMilliseconds, retryAttempt);
					}));
		// TryAdd keeps a registration made earlier by the host, so an application can supply its
		// own implementation before calling this method.
		builder.Services.TryAddSingleton<IOpenIdConnectClientManager, OpenIdConnectClientManager>();

		// add configuration specific to post-login OpenIdConnect here
		builder.Services.TryAddEnumerable(ServiceDescriptor
			.Singleton<IPostConfigureOptions<AuthenticationOptions>, OpenIdConnectPostConfigureAuthenticationOptions>());
		// TryAddEnumerable adds each post-configure class once, even when AddIdentityWeb is called
		// for more than one scheme.
		builder.Services
			.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<OpenIdConnectOptions>,
				Cosmos.Authentication.OpenIdConnect.OpenIdConnectPostConfigureOptions>());

		// no other cookie authentication is used -- configure the generic cookie handler
		builder.Services
			.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<CookieAuthenticationOptions>,
				CookieAuthenticationPostConfigureOptions>());


		// add caching for discovery documents
		builder.Services.TryAddSingleton<IDiscoveryCache>(provider =>
		{
			var httpClientFactory = provider.GetRequiredService<IHttpClientFactory>();
			// The discovery cache is created on first resolve, so IConfigurationManager must
			// already be registered by then.
			var configReader = provider.GetRequiredService<IConfigurationManager>().GetSystemReader();
			var idpBaseUrl = "";
			// If the key is missing, the base address stays empty and the cache is still created.
			// Discovery then fails when it is requested, and GetIpServiceClientAccessToken throws
			// on the error result.
			if (configReader.TryGetUri("mak://IdentityWeb_Public", out var uri))
			{
				idpBaseUrl = uri.ToString().TrimEnd('/').ToLowerInvariant();
			}

			return new DiscoveryCache(idpBaseUrl, () => httpClientFactory.CreateClient());
		});

		builder.Services.TryAddSingleton<IIpServiceSessionManager, IpServiceSessionManager>();

		// The cookie scheme name must match the name checked in
		// CookieAuthenticationPostConfigureOptions and the scheme used for sign-in and sign-out
		// there.
		builder.AddCookie("WESECookie");

		builder.AddOpenIdConnect(authenticationScheme, configureOptions);

		return builder;
	}

	/// <summary>
	/// Determines whether identity web authentication should be enabled based on the specified configuration values.
	/// </summary>
	/// <param name="configuration">The configuration instance containing application settings used to evaluate authentication requirements. Must not
	/// be null.</param>
	/// <returns>true if identity web authentication should be used; otherwise, false.</returns>
	public static bool UseIdentityWebAuthentication(this IConfiguration configuration)
	{
		// Makes two attempts one second apart and returns false if both throw. The check is
		// synchronous and blocks the calling thread for up to about a second plus the lookup time.
		ArgumentNullException.ThrowIfNull(configuration);

		// try a few times to create the runtime information before failing and defaulting to disabled
		for (var i = 0; i < 2; i++)
		{
			try
			{
				return configuration.UseIdentityWebAuthenticationUnsafe();
			}
			catch
			{
				// ignore - likely can't find the application key
			}

			// Sleeps only between attempts, never after the last one.
			if (i < 1)
			{
				Thread.Sleep(1000);
			}
		}

		return false;
	}

	/// <summary>
	/// Builds a separate, short-lived container with the cache removed, so every call reads the
	/// current feature values. It does not depend on the host's container, so it can run before
	/// that container exists. The container is disposed on exit.
	/// </summary>
	private static bool UseIdentityWebAuthenticationUnsafe(this IConfiguration configuration)
	{
		ArgumentNullException.ThrowIfNull(configuration);

		var serviceCollection = new ServiceCollection();
		serviceCollection.AddSingleton(configuration);
		serviceCollection.AddMetaService(options => { options.RemoveCache(); });

		using var serviceProvider = serviceCollection.BuildServiceProvider();
		var configurationManager = serviceProvider.GetRequiredService<IConfigurationManager>();

		// If the lookup fails, items stays null and the method returns false.
		configurationManager.GetSystemReader().TryGetItems("Common.Features", out var items);
		if (items is null)
		{
			return false;
		}

		var settings = items.AsDictionary();

		// A setting for this application key takes precedence over the global default, even when
		// it is false.
		if (settings.TryGetValue($"Common.Features.System_IdentityWebAuthentication_{MetaKey.ToSafeKeyPart(configurationManager.ApplicationKey)}",
			    out var item))
		{
			return item.GetBool();
		}

		settings.TryGetValue("Common.Features.System_IdentityWebAuthentication", out var defaultItem);
		if (defaultItem is null)
		{
			return false;
		}

		return defaultItem.GetBool();
	}
}
