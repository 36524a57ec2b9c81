using Velletec.Deployment.Operational.Api.Diagnostics.Models;

namespace Velletec.Deployment.Operational.Api.Diagnostics;

/// <summary>
/// Runs two queries one after the other and returns the steps of both, the first query's first.
/// </summary>
public class CombineGetDiagnosticsQuery : IGetDiagnosticsQuery
{
    private readonly IGetDiagnosticsQuery _first;
    private readonly IGetDiagnosticsQuery _second;

    public CombineGetDiagnosticsQuery(IGetDiagnosticsQuery first, IGetDiagnosticsQuery second)
    {
        _first = first ?? throw new ArgumentNullException(nameof(first));
        _second = second ?? throw new ArgumentNullException(nameof(second));
    }

    public async Task<DiagnosticsResult> ExecuteAsync(DiagnosticsMode mode, String? domainId = null, CancellationToken cancellationToken = default)
    {
        var first = await _first.ExecuteAsync(mode, domainId, cancellationToken).ConfigureAwait(false);
        var second = await _second.ExecuteAsync(mode, domainId, cancellationToken).ConfigureAwait(false);

        return new DiagnosticsResultBuilder(Array.Empty<DiagnosticsStep>())
            .AddSteps(first)
            .AddSteps(second)
            .Build();
    }
}
