using Velletec.Deployment.Operational.Api.Diagnostics.Models;

namespace Velletec.Deployment.Operational.Api.Diagnostics;

/// <summary>
/// Runs the diagnostics of the given mode, for one domain or for the application as a whole.
/// </summary>
public interface IGetDiagnosticsQuery
{
    Task<DiagnosticsResult> ExecuteAsync(DiagnosticsMode mode, String? domainId = null, CancellationToken cancellationToken = default);
}
