namespace Velletec.Deployment.Operational.Api.Diagnostics.Models;

/// <summary>
/// Collects steps, in the order they are added, into a <see cref="DiagnosticsResult"/>.
/// </summary>
public class DiagnosticsResultBuilder
{
    private readonly List<DiagnosticsStep> _steps;

    public DiagnosticsResultBuilder(IEnumerable<DiagnosticsStep> steps)
    {
        _steps = new List<DiagnosticsStep>(steps ?? throw new ArgumentNullException(nameof(steps)));
    }

    public DiagnosticsResultBuilder AddStep(DiagnosticsStepBuilder step)
    {
        _steps.Add((step ?? throw new ArgumentNullException(nameof(step))).Build());
        return this;
    }

    public DiagnosticsResultBuilder AddSteps(DiagnosticsResult result)
    {
        _steps.AddRange((result ?? throw new ArgumentNullException(nameof(result))).Steps);
        return this;
    }

    public DiagnosticsResult Build() => new(_steps);
}
