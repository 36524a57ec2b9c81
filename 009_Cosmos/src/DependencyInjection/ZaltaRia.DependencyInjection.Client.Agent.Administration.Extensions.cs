using Cosmos.Api.Client.ResourceAgent;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Velletec.Security.Authentication.Jwt;
using Velletec.Security.Claims;
using System;
using System.Linq;
using System.Net.Http.Headers;

// ReSharper disable once CheckNamespace
namespace Cosmos.DependencyInjection;

/// <summary>
/// Extensions on the IServiceCollection type.
/// </summary>
public static class ResourceAgentClientServiceCollectionExtensions
{
    private const string ResourceAgentJwtCreatorName = "Cosmos.Api.Client.ResourceAgent";

    /// <summary>
    /// Adds the ResourceAgentClient to the ServiceCollection.
    /// Use this method if you need full access to the generated client.
    /// </summary>
    /// <param name="services">The service collection to add the ResourceAgentClient to</param>
    /// <returns>Returns the same service collection for follow-up operations on the collection.</returns>
    public static IServiceCollection AddResourceAgentClient(this IServiceCollection services)
    {
        if (services == null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        // Registration is idempotent: if any descriptor for the interface already exists, nothing
        // is added, so an earlier registration with other settings wins.
        if (services.Any(x => x.ServiceType == typeof(IResourceAgentClient)))
        {
            return services;
        }

        // The creator name must equal the name given to the JWT handler below, or the handler
        // would not find these token settings.
        services.AddBackendJwtCreator(ResourceAgentJwtCreatorName, configure =>
        {
            configure.Audience = "WE.Agent.Web";
            // Only the domain id claim of the current user is carried into the backend token; all
            // other user claims are dropped.
            configure.AddCurrentUserClaimsFilter = ClaimsFilter.KeepClaimTypes(
                "http://schemas.zaltaria.net/2013/03/identity/claims/domainid");
        });

        // The handlers wrap each other in the order they are added, so requests pass through them
        // in that order before reaching the service.
        services.AddHttpClient<IResourceAgentClient, ResourceAgentClient>(configureClient =>
                {
                    var mediaType = new MediaTypeWithQualityHeaderValue("application/json");
                    configureClient.DefaultRequestHeaders.Accept.Add(mediaType);
                    // Requests that take longer than 120 seconds are cancelled by the client and
                    // fail with a timeout.
                    configureClient.Timeout = TimeSpan.FromSeconds(120);
                })
               .AddConfigurationDomainHandler()
               .AddJwtHandler(ResourceAgentJwtCreatorName, null)
               .AddUserAgentHandler()
               .AddApiFaultHandler();

        return services;
    }
}
