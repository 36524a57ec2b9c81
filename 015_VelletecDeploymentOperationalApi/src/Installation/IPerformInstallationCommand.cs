using Velletec.Deployment.Operational.Api.Installation.Models;

namespace Velletec.Deployment.Operational.Api.Installation;

/// <summary>
/// Performs the application's installation steps, for one domain or for the application as a whole.
/// </summary>
public interface IPerformInstallationCommand
{
    Task<InstallationResult> ExecuteAsync(InstallationParameters parameters, string domainId = null,
        CancellationToken cancellationToken = default);
}
