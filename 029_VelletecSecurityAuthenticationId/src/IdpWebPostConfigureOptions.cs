/*
 * Fills in every IdpWebOptions value left unset after configuration, so the handler can rely on
 * them. These are the state protector, the backchannel HttpClient, the endpoint factories and the
 * factories for the artifact resolver, principal creator and claims provider. When no endpoint is
 * configured, the default endpoint factories build the portal address at request time. They read a
 * meta key named after the current security runtime context, drop any trailing ".aspx" page,
 * ensure a trailing slash and append "Start.aspx" or "Logout.aspx".
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System.Net.Http;
using System.Text.RegularExpressions;
using Velletec.MetaService.Client.Abstractions;
using Velletec.Runtime.Abstractions;
using Velletec.Security.Authentication.Artifact.Client;
using Velletec.Security.Authentication.Artifact.Client.Providers;
using Velletec.Security.Authentication.Claims;
using Velletec.Security.Authentication.Principal;

namespace Velletec.Security.Authentication.IdpWeb
{
    /// <summary>
    /// Used to setup defaults for all <see cref="IdpWebOptions"/>.
    /// </summary>
    internal class IdpWebPostConfigureOptions : IPostConfigureOptions<IdpWebOptions>
    {
        /// <summary>
        /// This is the provider used only when the options have no DataProtectionProvider of their
        /// own.
        /// </summary>
        private readonly IDataProtectionProvider _dataProtection;

        /// <summary>
        /// Initial options
        /// </summary>
        /// <param name="dataProtection"></param>
        public IdpWebPostConfigureOptions(IDataProtectionProvider dataProtection)
        {
            _dataProtection = dataProtection;
        }

        public void PostConfigure(string? name, IdpWebOptions options)
        {
            // This must come before the StateDataFormat block, which creates its protector from
            // this provider.
            options.DataProtectionProvider ??= _dataProtection;

            if (options.Backchannel == null)
            {
                options.Backchannel = new HttpClient(options.BackchannelHttpHandler ?? new HttpClientHandler());
                options.Backchannel.DefaultRequestHeaders.UserAgent.ParseAdd("Bramezo ASP.NET Core IDP web handler");
                options.Backchannel.Timeout = options.BackchannelTimeout;
                // The limit is 1024 * 1024 * 10 = 10,485,760 bytes.
                options.Backchannel.MaxResponseContentBufferSize = 1024 * 1024 * 10; // 10 MB
            }

            if (options.StateDataFormat == null)
            {
                // The type name, the scheme name and "v1" are the purposes, so state protected for
                // one scheme cannot be unprotected by another.
                var dataProtector = options.DataProtectionProvider.CreateProtector(
                    typeof(IdpWebOptions).FullName!, name!, "v1");
                options.StateDataFormat = new PropertiesDataFormat(dataProtector);
            }

            // Setting AuthenticationEndpoint or SignOutEndpoint to an empty string clears the
            // factory, which lets these configuration-based defaults apply.
            if (options.AuthenticationEndpointFactory == null)
            {
                options.AuthenticationEndpointFactory = GetAuthenticationEndpointAsync;
            }

            if (options.SignOutEndpointFactory == null)
            {
                options.SignOutEndpointFactory = GetSignOutEndpointAsync;
            }

            options.ResolveArtifactParameters ??= new ResolveArtifactParameters();

            if (options.ResolveArtifactParameters.ResolverFactory == null)
            {
                // With no TokenEndpoint, a registered IArtifactResolver service is used. Otherwise
                // a DefaultArtifactResolver aimed at that endpoint is built each time the factory
                // runs.
                if (string.IsNullOrEmpty(options.TokenEndpoint))
                {
                    options.ResolveArtifactParameters.ResolverFactory = serviceProvider =>
                    {
                        return serviceProvider.GetService<IArtifactResolver>();
                    };
                }
                else
                {
                    options.ResolveArtifactParameters.ResolverFactory = serviceProvider =>
                    {
                        var tokenEndpointUriProvider = new IdentityProviderUriProvider(options.TokenEndpoint);
                        return new DefaultArtifactResolver(
                            serviceProvider.GetService<IHttpClientFactory>()!,
                            tokenEndpointUriProvider,
                            serviceProvider.GetService<IConfigurationDomainIdProvider>());
                    };
                }
            }

            options.CreatePrincipalParameters ??= new CreatePrincipalParameters();

            // These defaults use registered services and yield null when none is registered. The
            // handler treats a null creator as a failure.
            if (options.CreatePrincipalParameters.CreatorFactory == null)
            {
                options.CreatePrincipalParameters.CreatorFactory = serviceProvider =>
                {
                    return serviceProvider.GetService<IPrincipalCreator>();
                };
            }

            if (options.CreatePrincipalParameters.ClaimsProviderFactory == null)
            {
                options.CreatePrincipalParameters.ClaimsProviderFactory = serviceProvider =>
                {
                    return serviceProvider.GetService<IClaimsProvider>();
                };
            }
        }

        private static async Task<string?> GetAuthenticationEndpointAsync(IServiceProvider serviceProvider)
        {
            var baseUri = await GetIdentityPortalBaseUriAsync(serviceProvider);
            // The base URI always ends in "/", so the page name is appended directly.
            return baseUri is null ? null : $"{baseUri}Start.aspx";
        }

        private static async Task<string?> GetSignOutEndpointAsync(IServiceProvider serviceProvider)
        {
            var baseUri = await GetIdentityPortalBaseUriAsync(serviceProvider);
            return baseUri is null ? null : $"{baseUri}Logout.aspx";
        }

        private static async Task<Uri?> GetIdentityPortalBaseUriAsync(IServiceProvider serviceProvider)
        {
            var runtimeInformation = serviceProvider.GetRequiredService<IRuntimeInformation>();
            // Without a runtime context no key can be formed, so the default endpoint factories
            // throw.
            var securityRuntimeContext = runtimeInformation.GetSecurityRuntimeContext();
            if (securityRuntimeContext is null)
            {
                throw new InvalidOperationException($"Unable to resolve the IDP web URI. No runtime context is available.");
            }

            var uriKey = $"Public.Address.idpweb_{securityRuntimeContext.Name}";

            var reader = await GetReaderAsync(serviceProvider);
            // The success flag is ignored and only the value is checked. A null value is reported
            // as a missing or invalid key.
            var (_, value) = await reader.TryGetUriAsync(uriKey);

            if (value is null)
            {
                throw new InvalidOperationException(
                    $"Unable to resolve the IDP web URI. The value of the meta key '{uriKey}' is empty or invalid.");
            }

            // Fix the url to have ending '/'.
            var uriBuilder = new UriBuilder(value);
            // This removes a final "*.aspx" segment that follows a slash. For example,
            // "/idp/Start.aspx" becomes "/idp/", while "/idp" has no match and becomes "/idp/" on
            // the next step.
            uriBuilder.Path = Regex.Replace(uriBuilder.Path, @"^(\/.*)((?<=\/).*?\.aspx)$", "$1", RegexOptions.IgnoreCase);

            if (!uriBuilder.Path.EndsWith('/'))
            {
                uriBuilder.Path += "/";
            }

            return uriBuilder.Uri;
        }

        private static async Task<IConfigurationReader> GetReaderAsync(IServiceProvider serviceProvider)
        {
            var configurationManager = serviceProvider.GetRequiredService<IConfigurationManager>();
            // Without a registered domain id provider, the system provider supplies the domain
            // whose configuration reader is used.
            var domainId = (serviceProvider.GetService<IConfigurationDomainIdProvider>() ?? SystemConfigurationDomainIdProvider.Instance).GetOrSystem();

            return await configurationManager.GetReaderAsync(domainId);
        }
    }
}
