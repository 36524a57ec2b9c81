/*
 * Registers two alternative claims pipelines with dependency injection. AddApiClaimsProvider calls
 * a single claims API, while AddClaimsProvider combines providers built from ClaimsProviderOptions
 * factories. On each resolve, both build a chain of decorators around the source: optional
 * caching, merging with the identity's own claims, filtering, and storing domain and identity in
 * accessors. Each exposes the chain as IClaimsProvider through an adapter or an empty provider.
 * Both use TryAddTransient, so whichever method runs first decides both registered providers; the
 * later call still adds its HTTP client and options.
 */
using Cosmos.Authorization.ClaimsProvider;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Velletec.MetaService.Client.Abstractions;
using Velletec.Security.Authentication.Claims;
using Velletec.Security.Authentication.Jwt;
using Velletec.Security.Principal.Abstractions;
using System.Net.Http.Headers;

namespace Cosmos.DependencyInjection
{
    public static class ClaimsProviderServiceCollectionExtensions
    {
        private const string ApiClaimsJwtCreatorName = "Cosmos.Security.Authentication.ApiClaimsProvider";

        private const string EcCommonApiJwtCreatorName = "Cosmos.Security.Authentication.EcCommonApi";

        public static IServiceCollection AddApiClaimsProvider(
            this IServiceCollection services,
            Action<ApiClaimsProviderOptions> configure,
            JwtHandlerOptions jwtHandlerOptions = null)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }
            if (configure == null)
            {
                throw new ArgumentNullException(nameof(configure));
            }

            var claimsProviderOptions = new ApiClaimsProviderOptions();
            configure(claimsProviderOptions); // Configure also as a plain options object so that we can get the JwtCreatorOptions properties.

            // The same delegate also feeds IOptions<ApiClaimsProviderOptions>, so it runs more
            // than once and must give the same result each time.
            services.Configure(configure);

            // The locally configured instance supplies the token settings for the creator
            // registered under this name, which AddJwtHandler below refers to.
            services.AddBackendJwtCreator(ApiClaimsJwtCreatorName, claimsProviderOptions);
            services.AddMemoryCache(); // IMemoryCache

            // The typed client registration makes ApiClaimsProvider resolvable with this
            // HttpClient: JSON Accept header, 120-second timeout and the handlers listed after it.
            services.AddHttpClient<ApiClaimsProvider>(configureClient =>
                {
                    var mediaTypeHeader = new MediaTypeWithQualityHeaderValue("application/json");
                    configureClient.DefaultRequestHeaders.Accept.Add(mediaTypeHeader);
                    configureClient.Timeout = TimeSpan.FromSeconds(120);
                })
                .AddConfigurationDomainHandler()
                .AddAccessTokenHandler()
                .AddJwtHandler(
                    ApiClaimsJwtCreatorName,
                    jwtHandlerOptions)
                .AddUserAgentHandler()
                .AddApiFaultHandler();

            // The chain is built from the inside out, so the last wrapper,
            // StoreIdentityInAccessor, receives calls first. The cache wraps only the API
            // provider, so claims taken from the identity itself are merged after the cache on
            // every call.
            services.TryAddTransient<IAuthorizationClaimsProvider>(serviceProvider =>
            {
                var claimsProviderOptions = serviceProvider.GetRequiredService<IOptions<ApiClaimsProviderOptions>>().Value;

                var configurationManager = serviceProvider.GetRequiredService<IConfigurationManager>();
                // Optional lookups that give null when the service is not registered.
                var configurationDomainAccessor = serviceProvider.GetService<IConfigurationDomainAccessor>();
                var identityAccessor = serviceProvider.GetService<IPrincipalAccessor>();
                var identityProvider = serviceProvider.GetService<IPrincipalProvider>();
                var identityClaimsProvider = new IdentityClaimsProvider(
                    serviceProvider.GetService<IOptions<IdentityClaimsProviderOptions>>());
                // Resolved as the typed client registered above.
                IAuthorizationClaimsProvider claimsProvider = serviceProvider.GetRequiredService<ApiClaimsProvider>();

                if (claimsProviderOptions.UseCache)
                {
                    var memoryCache = serviceProvider.GetRequiredService<IMemoryCache>();
                    var cachedClaimsProviderOptions =
                        serviceProvider.GetService<IOptions<CachedClaimsProviderOptions>>();

                    claimsProvider = new CachedClaimsProvider(
                        claimsProvider,
                        configurationManager,
                        memoryCache,
                        cachedClaimsProviderOptions);
                }
                
                // Merges identity claims with the API claims using the configured comparer, which
                // matches type and value by default.
                claimsProvider = new CombineClaimsProvider(
                    new[]
                    {
                        identityClaimsProvider,
                        claimsProvider
                    },
                    claimsProviderOptions.ClaimComparer);

                // Filtering runs on the merged set, so it applies to identity and API claims
                // alike.
                claimsProvider = new FilterClaimsProvider(claimsProvider, claimsProviderOptions.ClaimsFilter);

                claimsProvider = new StoreDomainInAccessor(claimsProvider, configurationManager, configurationDomainAccessor, identityProvider);
                claimsProvider = new StoreIdentityInAccessor(claimsProvider, identityAccessor);

                return claimsProvider;
            });

            // With UseAsVelletecClaimsProvider (true by default) this adapts the chain above.
            // Otherwise it returns the shared empty provider.
            services.TryAddTransient<IClaimsProvider>(serviceProvider =>
            {
                var claimsProviderOptions = serviceProvider.GetRequiredService<IOptions<ApiClaimsProviderOptions>>().Value;
                var httpContextAccessor = serviceProvider.GetService<IHttpContextAccessor>();

                if (claimsProviderOptions.UseAsVelletecClaimsProvider)
                {
                    return new ClaimsProviderAdapter(
                        serviceProvider.GetRequiredService<IAuthorizationClaimsProvider>(),
                        httpContextAccessor,
                        serviceProvider.GetService<IOptions<ClaimsProviderAdapterOptions>>());
                }

                return EmptyClaimsProvider.Instance;
            });

            return services;
        }

        public static IServiceCollection AddClaimsProvider(
            this IServiceCollection services,
            Cosmos.Api.Client.ResourceAgent.Realm realm,
            Action<ClaimsProviderOptions> configure = null)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            // PostConfigure runs after every Configure delegate, so this realm overrides any Realm
            // set by configure.
            services.PostConfigure<ClaimsProviderOptions>(configureOptions =>
            {
                configureOptions.Realm = realm;
            });

            return AddClaimsProvider(services, configure);
        }

        public static IServiceCollection AddClaimsProvider(this IServiceCollection services, Action<ClaimsProviderOptions> configure = null)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            // Without a delegate, the options keep whatever other registrations give them.
            if (configure != null)
            {
                services.Configure(configure);
            }

            // Registers this class as an options setup for ClaimsProviderOptions alongside any
            // delegate above.
            services
                .ConfigureOptions<PostConfigureResourceAgentClaimsProviderOptions>();

            services
                .AddMemoryCache() // IMemoryCache
                .AddResourceAgentClient();

            // Named creator for the token the typed client below sends; its audience is fixed here
            // rather than taken from options.
            services.AddBackendJwtCreator(EcCommonApiJwtCreatorName, options =>
            {
                options.Audience = "WE.EC.Common.Api";
            });

            services.AddHttpClient<EcCommonApiClaimsProvider>(configureClient =>
                {
                    var mediaTypeHeader = new MediaTypeWithQualityHeaderValue("application/json");
                    configureClient.DefaultRequestHeaders.Accept.Add(mediaTypeHeader);
                    configureClient.Timeout = TimeSpan.FromSeconds(120);
                })
                .AddConfigurationDomainHandler()
                .AddJwtHandler(jwtCreatorName: EcCommonApiJwtCreatorName)
                .AddUserAgentHandler()
                .AddApiFaultHandler();

            // Unlike AddApiClaimsProvider, the cache here wraps all factory-built providers
            // together. The identity claims are then merged in a second combine outside the cache
            // with the same comparer.
            services.TryAddTransient<IAuthorizationClaimsProvider>(serviceProvider =>
            {
                var configurationManager = serviceProvider.GetRequiredService<IConfigurationManager>();
                var claimsProviderOptions = serviceProvider.GetRequiredService<IOptions<ClaimsProviderOptions>>().Value;

                // Select is deferred, so each factory runs when CombineClaimsProvider enumerates
                // the sequence, receiving the service provider of this resolve.
                IAuthorizationClaimsProvider claimsProvider = new CombineClaimsProvider(
                    claimsProviderOptions.ClaimsProviderFactories.Select(factory => factory(serviceProvider)),
                    claimsProviderOptions.ClaimComparer);

                if (claimsProviderOptions.UseCache)
                {
                    var memoryCache = serviceProvider.GetRequiredService<IMemoryCache>();
                    var cachedClaimsProviderOptions =
                        serviceProvider.GetService<IOptions<CachedClaimsProviderOptions>>();

                    claimsProvider = new CachedClaimsProvider(
                        claimsProvider,
                        configurationManager,
                        memoryCache,
                        cachedClaimsProviderOptions);
                }

                var configurationDomainAccessor = serviceProvider.GetService<IConfigurationDomainAccessor>();
                var identityClaimsProvider = new IdentityClaimsProvider(
                    serviceProvider.GetService<IOptions<IdentityClaimsProviderOptions>>());

                var identityAccessor = serviceProvider.GetService<IPrincipalAccessor>();
                var identityProvider = serviceProvider.GetService<IPrincipalProvider>();

                claimsProvider = new CombineClaimsProvider(
                    new[]
                    {
                        identityClaimsProvider,
                        claimsProvider
                    },
                    claimsProviderOptions.ClaimComparer);

                // The outer layers match the API variant: filter first, then domain storage, with
                // identity storage outermost.
                claimsProvider = new FilterClaimsProvider(claimsProvider, claimsProviderOptions.ClaimsFilter);

                claimsProvider = new StoreDomainInAccessor(claimsProvider, configurationManager, configurationDomainAccessor, identityProvider);
                claimsProvider = new StoreIdentityInAccessor(claimsProvider, identityAccessor);

                return claimsProvider;
            });

            // Same adapter choice as in AddApiClaimsProvider, driven here by
            // ClaimsProviderOptions.
            services.TryAddTransient<IClaimsProvider>(serviceProvider =>
            {
                var claimsProviderOptions = serviceProvider.GetRequiredService<IOptions<ClaimsProviderOptions>>().Value;
                var httpContextAccessor = serviceProvider.GetService<IHttpContextAccessor>();

                if (claimsProviderOptions.UseAsVelletecClaimsProvider)
                {
                    return new ClaimsProviderAdapter(
                        serviceProvider.GetRequiredService<IAuthorizationClaimsProvider>(),
                        httpContextAccessor,
                        serviceProvider.GetService<IOptions<ClaimsProviderAdapterOptions>>());
                }

                return EmptyClaimsProvider.Instance;
            });

            return services;
        }
    }
}
