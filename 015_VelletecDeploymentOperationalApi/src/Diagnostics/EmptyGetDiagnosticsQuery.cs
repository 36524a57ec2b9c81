using Velletec.Deployment.Operational.Api.Diagnostics.Models;

namespace Velletec.Deployment.Operational.Api.Diagnostics;

/// <summary>
/// The query used when the application registers none: it reports no steps.
/// </summary>
public sealed class EmptyGetDiagnosticsQuery : IGetDiagnosticsQuery
{
    public static readonly EmptyGetDiagnosticsQuery Instance = new();

    private EmptyGetDiagnosticsQuery()
    {
    }

    public Task<DiagnosticsResult> ExecuteAsync(DiagnosticsMode mode, String? domainId = null, CancellationToken cancellationToken = default) =>
        Task.FromResult(DiagnosticsResult.Empty);
}
