/*
 * Completes OperationalApiOptions after user configuration. Each factory left null gets a default
 * that resolves the service from the container or falls back to a built-in implementation. The
 * delete-cache, diagnostics and installation factories are then replaced by factories that wrap
 * what they produce in error-handling, logging and domain decorators.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;

using Velletec.Deployment.Operational.Api.Configuration;
using Velletec.Deployment.Operational.Api.Diagnostics;
using Velletec.Deployment.Operational.Api.Information;
using Velletec.Deployment.Operational.Api.Installation;
using Velletec.Deployment.Operational.Api.Installation.Models;
using Velletec.MetaService.Client.Abstractions;
using Velletec.SysLog.Client.Abstractions;

namespace Velletec.Deployment.Operational.Api.Options;

internal class PostConfigureOperationalApiOptions
    : IPostConfigureOptions<OperationalApiOptions>
{
    private readonly IConfigurationManager _configurationManager;
    private readonly IConfigurationDomainAccessor _domainAccessor;
    private readonly ISysLoggerFactory _sysLoggerFactory;
    private readonly HealthCheckService _healthCheckService;
    
    public PostConfigureOperationalApiOptions(
        IConfigurationManager configurationManager,
        IConfigurationDomainAccessor domainAccessor = null,
        ISysLoggerFactory sysLoggerFactory = null,
        HealthCheckService healthCheckService = null)
    {
        _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
        // Missing optional services fall back to null instances, but the health check service may
        // stay null, which only turns off combining diagnostics with health checks.
        _domainAccessor = domainAccessor ?? NullConfigurationDomainAccessor.Instance;
        _sysLoggerFactory = sysLoggerFactory ?? NullSysLoggerFactory.Instance;
        _healthCheckService = healthCheckService;
    }

    public void PostConfigure(string name, OperationalApiOptions options)
    {
        options.DeleteCachedConfigurationsCommandFactory ??= DeleteCachedConfigurationsCommandFactory;
        // The current factory is captured in a local before the property is overwritten; the new
        // lambda calls the local, because reading the property inside it would call itself
        // endlessly.
        var commandFactory = options.DeleteCachedConfigurationsCommandFactory;
        options.DeleteCachedConfigurationsCommandFactory = serviceProvider =>
            new SafeDeleteCachedConfigurationsCommand(
                commandFactory(serviceProvider), _configurationManager, _sysLoggerFactory);
        
        options.GetApplicationInformationQueryFactory ??= GetApplicationInformationQueryFactory;
        
        options.GetDiagnosticsQueryFactory ??= GetDiagnosticsQueryFactory;
        var diagnosticsFactory = options.GetDiagnosticsQueryFactory;
        options.GetDiagnosticsQueryFactory = serviceProvider =>
        {
            IGetDiagnosticsQuery diagnostics = diagnosticsFactory(serviceProvider);
            // The flag is read each time the factory runs, not now. A null query from the health
            // check factory keeps the plain diagnostics query.
            if (options.CombineGetDiagnosticsQueryWithHealthChecks && _healthCheckService != null)
            {
                var healthDiagnostics = options.HealthCheckGetDiagnosticsQueryFactory(serviceProvider, _healthCheckService);
                if (healthDiagnostics != null)
                {
                    diagnostics = new CombineGetDiagnosticsQuery(diagnostics, healthDiagnostics);
                }
            }
            
            // Each line wraps the previous query, so a call enters through PingGetDiagnosticsQuery
            // and passes inward through the all-domains, add-domain-step, domain-storing and safe
            // layers before reaching the base or combined query.
            diagnostics = new SafeGetDiagnosticsQuery(diagnostics, _configurationManager, _sysLoggerFactory);
            diagnostics = new Diagnostics.StoreDomainInAccessor(diagnostics, _configurationManager, _domainAccessor);
            diagnostics = new AddDomainStepToResult(diagnostics);
            
            diagnostics = new AllDomainsGetDiagnosticsQuery(diagnostics, _configurationManager);
            diagnostics = new PingGetDiagnosticsQuery(diagnostics);

            return diagnostics;
        };

        options.PerformInstallationCommandFactory ??= PerformInstallationCommandFactory;
        var performInstallationCommandFactory = options.PerformInstallationCommandFactory;
        options.PerformInstallationCommandFactory = serviceProvider =>
        {
            IPerformInstallationCommand performInstallationCommand =
                performInstallationCommandFactory(serviceProvider);
            // This reads the already wrapped delete factory from above, so installation receives
            // the Safe variant of the delete command.
            IDeleteCachedConfigurationsCommand deleteCachedConfigurationsCommand =
                options.DeleteCachedConfigurationsCommandFactory(serviceProvider);

            // A call runs in this order: delete caches, store the domain, catch exceptions, log
            // the first unlogged failed step, then perform the installation. Because failed-step
            // logging sits inside the exception handler, the failure step built from an exception
            // is not passed back through it.
            return new DeleteCachedConfigurationsBeforeInstallation(
                new Installation.StoreDomainInAccessor(
                    new SafePerformInstallationCommand(
                        new LogFailedInstallationStep(performInstallationCommand, _configurationManager, _sysLoggerFactory),
                        _configurationManager, _sysLoggerFactory),
                    _configurationManager, _domainAccessor), deleteCachedConfigurationsCommand);
        };
    }
    
    private IDeleteCachedConfigurationsCommand DeleteCachedConfigurationsCommandFactory(
        IServiceProvider serviceProvider) =>
        serviceProvider.GetService<IDeleteCachedConfigurationsCommand>()
        ?? new DefaultDeleteCachedConfigurationsCommand(_configurationManager);
    
    /// <summary>
    /// Without a registered query, only the application key is reported.
    /// </summary>
    private IGetApplicationInformationQuery GetApplicationInformationQueryFactory(
        IServiceProvider serviceProvider) =>
        serviceProvider.GetService<IGetApplicationInformationQuery>() ??
        new OnlyApplicationKeyGetApplicationInformationQuery(_configurationManager);

    /// <summary>
    /// Unregistered diagnostics and installation services fall back to the empty singleton
    /// implementations.
    /// </summary>
    private static IGetDiagnosticsQuery GetDiagnosticsQueryFactory(
        IServiceProvider serviceProvider) =>
        serviceProvider.GetService<IGetDiagnosticsQuery>() ?? EmptyGetDiagnosticsQuery.Instance;

    private static IPerformInstallationCommand PerformInstallationCommandFactory(
        IServiceProvider serviceProvider) =>
        serviceProvider.GetService<IPerformInstallationCommand>() ?? EmptyPerformInstallationCommand.Instance;
}
