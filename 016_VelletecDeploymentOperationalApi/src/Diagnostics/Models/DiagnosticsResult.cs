namespace Velletec.Deployment.Operational.Api.Diagnostics.Models;

/// <summary>
/// The steps of a diagnostics run; the run is operational when every step is.
/// </summary>
public class DiagnosticsResult
{
    /// <summary>
    /// A result with no steps, which counts as operational.
    /// </summary>
    public static DiagnosticsResult Empty => new(Array.Empty<DiagnosticsStep>());

    public DiagnosticsResult(IEnumerable<DiagnosticsStep> steps)
    {
        Steps = (steps ?? throw new ArgumentNullException(nameof(steps))).ToList();
    }

    public DiagnosticsResult(DiagnosticsStepBuilder step)
        : this(new[] { (step ?? throw new ArgumentNullException(nameof(step))).Build() })
    {
    }

    public bool IsOperational => Steps.All(step => step.IsOperational);

    public IReadOnlyList<DiagnosticsStep> Steps { get; }
}
