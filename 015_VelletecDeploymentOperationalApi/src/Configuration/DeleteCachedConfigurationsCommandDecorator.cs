using Velletec.Deployment.Operational.Api.Configuration.Models;

namespace Velletec.Deployment.Operational.Api.Configuration;

/// <summary>
/// Base for commands that wrap another command; by default it passes the call on.
/// </summary>
public abstract class DeleteCachedConfigurationsCommandDecorator : IDeleteCachedConfigurationsCommand
{
    private readonly IDeleteCachedConfigurationsCommand _command;

    protected DeleteCachedConfigurationsCommandDecorator(IDeleteCachedConfigurationsCommand command)
    {
        _command = command ?? throw new ArgumentNullException(nameof(command));
    }

    public virtual Task<OperationResult> ExecuteAsync(String? domainId = null, CancellationToken cancellationToken = default) =>
        _command.ExecuteAsync(domainId, cancellationToken);
}
