namespace Velletec.Deployment.Operational.Api.Installation.Models;

/// <summary>
/// The outcome of an installation step.
/// </summary>
public enum InstallationState
{
    Succeeded,
    Failed
}
