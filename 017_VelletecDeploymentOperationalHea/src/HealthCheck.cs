/*
 * Runs a health check across configuration domains. The public CheckHealthAsync chooses the domain
 * set, filters it through the overridable DomainPredicate, and hands the result to the abstract
 * domain-aware overload that subclasses implement. A domain supplied by the provider takes
 * precedence over listing every domain from the configuration manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.Deployment.Operational.HealthChecks;

/// <summary>
/// Base class for VELLETEC-aware health checks that validate infrastructure and configuration over MetaService domains.
/// Implements <see cref="IHealthCheck"/>.
/// </summary>
public abstract class HealthCheck : IHealthCheck
{
    /// <summary>
    /// Domain-aware health check body. Receives an already resolved collection of <see cref="IConfigurationDomain"/> instances.
    /// </summary>
    protected abstract Task<HealthCheckResult> CheckHealthAsync(
        HealthCheckContext context,
        IReadOnlyList<IConfigurationDomain> domains,
        CancellationToken cancellationToken = default);

    protected HealthCheck(IConfigurationManager configurationManager, IConfigurationDomainProvider domainProvider)
    {
        ConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
        DomainProvider = domainProvider ?? throw new ArgumentNullException(nameof(domainProvider));
    }

    protected IConfigurationManager ConfigurationManager { get; }

    protected IConfigurationDomainProvider DomainProvider { get; }

    public async Task<HealthCheckResult> CheckHealthAsync(
        HealthCheckContext context,
        CancellationToken cancellationToken = default)
    {
        // Only the out value is inspected. A non-null domain limits the check to that single
        // domain; otherwise every domain the manager lists is used.
        DomainProvider.TryGet(out var single);
        var domains = single != null
            ? new[] {single!}
            : await ConfigurationManager.ListDomainsAsync();

        var list = await domains
            .WhereAsync(DomainPredicate);

        // The filtered domains are materialized to match the IReadOnlyList parameter. An empty
        // list is still passed on, so subclasses must handle zero domains.
        return await CheckHealthAsync(context, list.ToList(), cancellationToken);
    }


    /// <summary>
    /// Subclasses override this to drop domains before the check body runs. The default keeps every
    /// domain.
    /// </summary>
    protected virtual Task<bool> DomainPredicate(IConfigurationDomain domain)
    {
        return Task.FromResult(true);
    }
}
