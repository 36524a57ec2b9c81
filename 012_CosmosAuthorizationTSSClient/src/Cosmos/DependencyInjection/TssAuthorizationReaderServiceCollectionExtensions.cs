/*
 * Registers the authorization reader, its facade factory and the two HTTP clients the facades
 * call, each client paired with its own named JWT creator. A consumer resolves
 * ITssAuthorizationReader, which goes through the singleton factory to pick a facade per call. The
 * TSS service client and the resource agent client get their tokens from the creator whose name
 * matches the string passed to AddJwtHandler. The method returns the collection so calls can be
 * chained.
 */
using System;
using System.Security.Claims;
using Cosmos.Api.Client.ResourceAgent;
using Cosmos.Authorization.TSS.Client;
using Cosmos.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client;
using Velletec.MetaService.Client.Abstractions;
using Velletec.Security.Authentication.Jwt;
using Velletec.Security.Claims;
using Velletec.TSS.Client;
using Claim = System.Security.Claims.Claim;

namespace Cosmos.DependencyInjection;

public static class TssAuthorizationReaderServiceCollectionExtensions
{
    public static IServiceCollection AddTssAuthorizationReader(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddSingleton<ITssAuthorizationReaderFacadeFactory, TssAuthorizationReaderFacadeFactory>();
        services.AddSingleton<ITssAuthorizationReader, TssAuthorizationReader>();

        services.AddResourceAgentClient();

        // This name must match the AddJwtHandler string on the TSS service client below, since
        // that string is what pairs the creator with the client; renaming one requires renaming
        // the other.
        services.AddJwtCreator("Cosmos.Authorization.TSSAuthorizationReader.JwtCreator", (options, serviceProvider) =>
        {
            var applicationKeyProvider = serviceProvider.GetRequiredService<IApplicationKeyProvider>();
            var applicationKey = applicationKeyProvider.Get();

            options.Audience = "WE.Platform.TSS.Service";
            options.Issuer = applicationKey;
            options.Lifetime = TimeSpan.FromMinutes(5);
            // Current user claims are turned off here, so the identity in the token comes from the
            // claims added in the descriptor action instead.
            options.AddCurrentUserClaims = false;

            options.AddTokenDescriptorAction(async descriptor =>
            {
                // The domain id is resolved inside the action, not when the options are set up, so
                // it is read each time the action runs.
                var configurationDomainIdProvider = serviceProvider.GetService<IConfigurationDomainIdProvider>();
                var configurationDomainId = configurationDomainIdProvider.Get();

                const string actorProfessional = "Actor_Professional";

                // These are the actor value and the tssuserid claim type that
                // ResourceAgentFacade.GetClaimsAsync looks for before it returns any claims;
                // ClaimTypes.Actor is the same URI that method checks.
                descriptor.AddClaim(new Claim(ClaimTypes.Actor, actorProfessional));
                descriptor.AddClaim(new Claim("http://schemas.zaltaria.net/2013/03/identity/claims/domainid",
                    configurationDomainId));
                descriptor.AddClaim(new Claim("http://schemas.zaltaria.net/2013/03/identity/claims/tssuserid", "HCWWeb"));
            });
        })
            // Signed with the back-end key the meta service holds, as the back-end creators are.
            .ConfigureSigningCredentialsProvider(serviceProvider =>
                new MetaServiceSigningCredentialsProvider(serviceProvider.GetRequiredService<IConfigurationManager>()));

        // This creator serves the resource agent client. Only the current user's domainid claim is
        // kept, and the name again has to match the AddJwtHandler call on that client.
        services.AddBackendJwtCreator("Cosmos.Authorization.TSS.Client.ResourceAgentHttpClient", configure =>
        {
            configure.Audience = "WE.Agent.Web";
            configure.AddCurrentUserClaimsFilter = ClaimsFilter.KeepClaimTypes(
                "http://schemas.zaltaria.net/2013/03/identity/claims/domainid");
        });

        services.AddHttpClient<ITssServiceHttpClient, TssServiceHttpClient>()
            .AddConfigurationDomainHandler()
            .AddJwtHandler("Cosmos.Authorization.TSSAuthorizationReader.JwtCreator")
            .AddUserAgentHandler()
            .AddApiFaultHandler();

        services
            .AddHttpClient<IResourceAgentHttpClient, ResourceAgentHttpClient>(configureClient =>
            {
                // Create an Accept HTTP header that requests JSON.
                var acceptHeader = new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json");

                // Add it as a request header for all requests.
                configureClient.DefaultRequestHeaders.Accept.Add(acceptHeader);
                configureClient.Timeout = TimeSpan.FromSeconds(120);
            })
            .AddConfigurationDomainHandler()
            .AddJwtHandler("Cosmos.Authorization.TSS.Client.ResourceAgentHttpClient")
            .AddUserAgentHandler()
            .AddApiFaultHandler();

        return services;
    }
}
