/*
 * Decorates an installation command so that cached configurations are deleted first, and only then
 * does the wrapped command run with the same parameters, domain id and cancellation token.
 */
using Velletec.Deployment.Operational.Api.Configuration;
using Velletec.Deployment.Operational.Api.Installation.Models;

namespace Velletec.Deployment.Operational.Api.Installation;

internal class DeleteCachedConfigurationsBeforeInstallation
    : PerformInstallationCommandDecorator
{
    private readonly IDeleteCachedConfigurationsCommand _deleteCachedConfigurationsCommand;

    public DeleteCachedConfigurationsBeforeInstallation(
        IPerformInstallationCommand performInstallationCommand,
        IDeleteCachedConfigurationsCommand deleteCachedConfigurationsCommand)
        : base(performInstallationCommand)
    {
        _deleteCachedConfigurationsCommand = deleteCachedConfigurationsCommand
                                             ?? throw new ArgumentNullException(nameof(deleteCachedConfigurationsCommand));
    }

    public override async Task<InstallationResult> ExecuteAsync(InstallationParameters parameters,
        string domainId = null,
        CancellationToken cancellationToken = default)
    {
        // Deletion is awaited before the inner call, so installation never starts until it
        // finishes; if this call throws, the exception propagates and the wrapped command is not
        // run.
        await _deleteCachedConfigurationsCommand.ExecuteAsync(cancellationToken: cancellationToken);
        return await base.ExecuteAsync(parameters, domainId, cancellationToken);
    }
}
