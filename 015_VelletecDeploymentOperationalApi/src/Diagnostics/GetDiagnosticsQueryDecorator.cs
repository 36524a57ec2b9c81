using Velletec.Deployment.Operational.Api.Diagnostics.Models;

namespace Velletec.Deployment.Operational.Api.Diagnostics;

/// <summary>
/// Base for queries that wrap another query; by default it passes the call on.
/// </summary>
public abstract class GetDiagnosticsQueryDecorator : IGetDiagnosticsQuery
{
    private readonly IGetDiagnosticsQuery _query;

    protected GetDiagnosticsQueryDecorator(IGetDiagnosticsQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
    }

    public virtual Task<DiagnosticsResult> ExecuteAsync(DiagnosticsMode mode, String? domainId = null, CancellationToken cancellationToken = default) =>
        _query.ExecuteAsync(mode, domainId, cancellationToken);
}
