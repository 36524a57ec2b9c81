using Velletec.Deployment.Operational.Api.Installation.Models;

namespace Velletec.Deployment.Operational.Api.Installation;

/// <summary>
/// Base for commands that wrap another command; by default it passes the call on.
/// </summary>
public abstract class PerformInstallationCommandDecorator : IPerformInstallationCommand
{
    private readonly IPerformInstallationCommand _command;

    protected PerformInstallationCommandDecorator(IPerformInstallationCommand command)
    {
        _command = command ?? throw new ArgumentNullException(nameof(command));
    }

    public virtual Task<InstallationResult> ExecuteAsync(InstallationParameters parameters, string domainId = null,
        CancellationToken cancellationToken = default) =>
        _command.ExecuteAsync(parameters, domainId, cancellationToken);
}
