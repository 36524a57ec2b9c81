/*
 * Answers Ping-mode diagnostics with an empty result without calling the inner query, and forwards
 * every other mode with its domain and token unchanged.
 */
using Velletec.Deployment.Operational.Api.Diagnostics.Models;

namespace Velletec.Deployment.Operational.Api.Diagnostics;

internal class PingGetDiagnosticsQuery : GetDiagnosticsQueryDecorator
{
    public PingGetDiagnosticsQuery(IGetDiagnosticsQuery query)
        : base(query)
    {
    }

    public override Task<DiagnosticsResult> ExecuteAsync(DiagnosticsMode mode, String? domainId = null, CancellationToken cancellationToken = default)
    {
        if (mode != DiagnosticsMode.Ping)
            return base.ExecuteAsync(mode, domainId, cancellationToken);

        return Task.FromResult(DiagnosticsResult.Empty);
    }
}
