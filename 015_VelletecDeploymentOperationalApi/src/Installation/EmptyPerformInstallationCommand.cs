using Velletec.Deployment.Operational.Api.Installation.Models;

namespace Velletec.Deployment.Operational.Api.Installation;

/// <summary>
/// The command used when the application registers none: one successful step with nothing done.
/// </summary>
public sealed class EmptyPerformInstallationCommand : IPerformInstallationCommand
{
    public static readonly EmptyPerformInstallationCommand Instance = new();

    private EmptyPerformInstallationCommand()
    {
    }

    public Task<InstallationResult> ExecuteAsync(InstallationParameters parameters, string domainId = null,
        CancellationToken cancellationToken = default) =>
        Task.FromResult(new InstallationResult(new InstallationStepBuilder("Installation").Succeeded()));
}
