/*
 * Builds a facade for one configuration domain. It first requires the configuration root to
 * include the MetaService provider. It then selects TssServiceFacade when the domain has a TSS
 * source setting and ResourceAgentFacade otherwise, handing each the clients injected once at
 * construction. The choice is logged at Information level on every call.
 */
using System;
using System.Linq;
using Cosmos.Api.Client.ResourceAgent;
using Cosmos.Authorization.TSS.Client.TssServiceFacade;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Cosmos.Authorization.TSS.Client;

internal class TssAuthorizationReaderFacadeFactory : ITssAuthorizationReaderFacadeFactory
{
    private readonly IConfiguration _configuration;
    private readonly IResourceAgentClient _resourceAgentClient;
    private readonly ITssServiceHttpClient _tssServiceHttpClient;
    private readonly IResourceAgentHttpClient _resourceAgentHttpClient;
    private readonly ILogger<TssServiceFacade.TssServiceFacade> _logger;

    public TssAuthorizationReaderFacadeFactory(IConfiguration configuration,
        IResourceAgentClient resourceAgentClient, ITssServiceHttpClient tssServiceHttpClient, IResourceAgentHttpClient resourceAgentHttpClient,
        ILogger<TssServiceFacade.TssServiceFacade> logger)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(resourceAgentClient);
        ArgumentNullException.ThrowIfNull(tssServiceHttpClient);
        ArgumentNullException.ThrowIfNull(resourceAgentHttpClient);
        ArgumentNullException.ThrowIfNull(logger);

        _configuration = configuration;
        _resourceAgentClient = resourceAgentClient;
        _tssServiceHttpClient = tssServiceHttpClient;
        _resourceAgentHttpClient = resourceAgentHttpClient;
        _logger = logger;
    }

    public ITssAuthorizationReader CreateTssAuthorizationReader(string domainId)
    {
        CheckConfigurationConfiguredToReadMetaService();

        if (UseTssService(domainId))
        {
            _logger.LogInformation("Using TssServiceFacade");
            return new TssServiceFacade.TssServiceFacade(_tssServiceHttpClient, _logger);
        }

        _logger.LogInformation("Using ResourceAgentFacade");
        return new ResourceAgentFacade(_resourceAgentClient, _resourceAgentHttpClient);
    }

    private bool UseTssService(string domainId)
    {
        // Any non-empty value selects the TSS service. For domain d1 the key read is
        // Domains:d1:Common:Databases:TSS:Source, and a missing or empty value selects the
        // resource agent.
        return !string.IsNullOrEmpty(_configuration.GetValue<string>($"Domains:{domainId}:Common:Databases:TSS:Source"));
    }
    
     private void CheckConfigurationConfiguredToReadMetaService()
     {
         if (_configuration is not IConfigurationRoot configuration)
         {
             ThrowIConfigurationNotConfiguredException();
             // This line is never reached at run time, but without it the compiler would treat
             // configuration as possibly unassigned after the if.
             return;
         }
 
         // The provider is matched by simple type name, so any provider class with that name
         // passes regardless of its namespace or assembly.
         if (configuration.Providers.Any(p => p.GetType().Name == "MetaServiceConfigurationProvider") == false)
         {
             ThrowIConfigurationNotConfiguredException();
         }
     }
 
     private static void ThrowIConfigurationNotConfiguredException()
     {
         throw new InvalidOperationException(
             "The IConfiguration is not configured to read from MetaService." +
             "Please add the MetaService configuration provider by calling 'IConfigurationBuilder.AddMetaService()' in the application startup code.");
     }
}
