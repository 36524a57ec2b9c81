/*
 * Expands the domain id "AllDomains", matched in any case, into one inner diagnostics run per
 * domain listed by the configuration manager, and merges all their steps into a single result. Any
 * other domain id, including null or empty, passes straight through to the inner query.
 */
using Velletec.Deployment.Operational.Api.Diagnostics.Models;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.Deployment.Operational.Api.Diagnostics;

internal class AllDomainsGetDiagnosticsQuery : GetDiagnosticsQueryDecorator
{
    private const String MacroAllDomains = "AllDomains";

    private readonly IConfigurationManager _configurationManager;

    public AllDomainsGetDiagnosticsQuery(IGetDiagnosticsQuery query, IConfigurationManager configurationManager)
        : base(query)
    {
        _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
    }

    public override async Task<DiagnosticsResult> ExecuteAsync(DiagnosticsMode mode, String? domainId = null, CancellationToken cancellationToken = default)
    {
        if (!String.Equals(domainId, MacroAllDomains, StringComparison.OrdinalIgnoreCase))
            return await base.ExecuteAsync(mode, domainId, cancellationToken);

        // If the manager lists no domains, the built result has no steps.
        var configurationDomains = await _configurationManager.ListDomainsAsync();
        var resultBuilder = new DiagnosticsResultBuilder(Array.Empty<DiagnosticsStep>());

        foreach (var configurationDomain in configurationDomains)
        {
            // Each domain's run is awaited before the next starts, so runs never overlap; an
            // exception from any run ends the loop and no partial result is returned.
            var result = await base.ExecuteAsync(mode, configurationDomain.DomainId, cancellationToken);

            resultBuilder.AddSteps(result);
        }

        return resultBuilder.Build();
    }
}
