/*
 * Decorates a diagnostics query so that, when a domain id is given, the inner result is preceded
 * by a summary step named after the domain, whose success equals the inner result's IsOperational.
 * Without a domain the inner result is returned unchanged.
 */
using Velletec.Deployment.Operational.Api.Diagnostics.Models;

namespace Velletec.Deployment.Operational.Api.Diagnostics;

internal class AddDomainStepToResult : GetDiagnosticsQueryDecorator
{
    public AddDomainStepToResult(IGetDiagnosticsQuery query)
        : base(query)
    {
    }

    public override async Task<DiagnosticsResult> ExecuteAsync(DiagnosticsMode mode, string? domainId = null, CancellationToken cancellationToken = default)
    {
        if (String.IsNullOrEmpty(domainId))
            return await base.ExecuteAsync(mode, domainId, cancellationToken);

        var result = await base.ExecuteAsync(mode, domainId, cancellationToken);
        // The summary step starts with no messages and gets only the fixed "Summary given below"
        // line.
        var summaryStepBuilder = new DiagnosticsStepBuilder($"Diagnostics for domain {domainId}", Array.Empty<String>());

        summaryStepBuilder.Succeeded(result.IsOperational);
        summaryStepBuilder.AddMessage("Summary given below");

        // A new result is built: the summary step first, then all inner steps in their original
        // order.
        return new DiagnosticsResultBuilder(Array.Empty<DiagnosticsStep>())
            .AddStep(summaryStepBuilder)
            .AddSteps(result)
            .Build();
    }
}
