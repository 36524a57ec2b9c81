namespace Velletec.Deployment.Operational.Api.Installation.Models;

/// <summary>
/// One step of an installation with its sub-steps; a failed step that was logged carries the
/// log entry's correlation id.
/// </summary>
public class InstallationStep
{
    public InstallationStep(string name, InstallationState state, string message, TimeSpan totalTime,
        IEnumerable<InstallationStep> steps, string correlationId = null)
    {
        Name = name ?? throw new ArgumentNullException(nameof(name));
        State = state;
        Message = message ?? string.Empty;
        TotalTime = totalTime;
        Steps = (steps ?? throw new ArgumentNullException(nameof(steps))).ToList();
        CorrelationId = correlationId;
    }

    public string Name { get; }

    public InstallationState State { get; }

    public string Message { get; }

    public TimeSpan TotalTime { get; }

    public IReadOnlyList<InstallationStep> Steps { get; }

    public string CorrelationId { get; set; }
}
