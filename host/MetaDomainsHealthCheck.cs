using Microsoft.Extensions.Diagnostics.HealthChecks;
using Velletec.Deployment.Operational.HealthChecks;
using Velletec.MetaService.Client.Abstractions;
using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;

namespace BackEnd.Host;

/// <summary>
/// A small domain health check, as a user of the library writes one: healthy when the meta service
/// knows the request's domain (or, outside a request, at least one domain).
/// </summary>
public sealed class MetaDomainsHealthCheck(IConfigurationManager configurationManager, IConfigurationDomainProvider domainProvider)
    : HealthCheck(configurationManager, domainProvider)
{
    protected override Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context,
        IReadOnlyList<IConfigurationDomain> domains, CancellationToken cancellationToken = default) =>
        Task.FromResult(domains.Count > 0
            ? HealthCheckResult.Healthy($"{domains.Count} domain(s): {string.Join(", ", domains.Select(x => x.DomainId))}")
            : HealthCheckResult.Unhealthy("The meta service lists no domain."));

    protected override Task<bool> DomainPredicate(IConfigurationDomain domain) => Task.FromResult(!domain.IsSystem());
}
