/*
 * Checks that a HealthCheck subclass is handed either the single domain the provider is bound to
 * or, with no bound domain, all domains that pass its predicate. DomainsCheck reports the ids it
 * received, sorted and comma-joined, as its description. The theory splits that text back into ids
 * and compares them.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Velletec.Deployment.Operational.HealthChecks;
using Velletec.MetaService.Client.Abstractions;
using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;

namespace BackEnd.Tests.Runtime;

[Collection("stubs")]
public class DomainHealthCheckTests(StubsFixture stubs)
{
    /// <summary>Lists the domains it was given.</summary>
    private sealed class DomainsCheck(IConfigurationManager manager, IConfigurationDomainProvider provider)
        : HealthCheck(manager, provider)
    {
        /// <summary>
        /// Order() sorts the ids so the description is stable, for example "1001,1002".
        /// </summary>
        protected override Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context,
            IReadOnlyList<IConfigurationDomain> domains, CancellationToken cancellationToken = default) =>
            Task.FromResult(HealthCheckResult.Healthy(string.Join(",", domains.Select(x => x.DomainId).Order())));

        /// <summary>
        /// Excludes the system domain, so it never appears in the description.
        /// </summary>
        protected override Task<bool> DomainPredicate(IConfigurationDomain domain) => Task.FromResult(!domain.IsSystem());
    }

    [Theory]
    [InlineData(null)]
    [InlineData("1002")]
    public async Task A_HealthCheck_runs_over_the_providers_domain_or_else_every_domain(string? domainId)
    {
        // stubs.Configuration(null) binds no domain, while "1002" binds the provider to that one
        // domain.
        var services = new ServiceCollection()
            .AddSingleton(stubs.Configuration(domainId))
            .AddLogging()
            .AddMetaService();
        services.AddHealthChecks().AddCheck<DomainsCheck>("domains", tags: [HealthCheckTags.Application]);

        var report = await services.BuildServiceProvider().GetRequiredService<HealthCheckService>()
            .CheckHealthAsync(x => x.Tags.Contains(HealthCheckTags.Application));

        var domains = report.Entries["domains"].Description!.Split(',');
        // Superset rather than Equal, because the stubs may hold more non-system domains than
        // these two.
        if (domainId is null)
            Assert.Superset(new HashSet<string> { "1001", "1002" }, domains.ToHashSet());
        else
            Assert.Equal([domainId], domains);
    }
}
