namespace Velletec.Deployment.Operational.Api.Installation.Models;

/// <summary>
/// The outcome of an installation: its main step, which holds the others.
/// </summary>
public class InstallationResult
{
    public InstallationResult(InstallationStepBuilder mainStep)
    {
        MainStep = (mainStep ?? throw new ArgumentNullException(nameof(mainStep))).Build();
    }

    public InstallationStep MainStep { get; }
}
