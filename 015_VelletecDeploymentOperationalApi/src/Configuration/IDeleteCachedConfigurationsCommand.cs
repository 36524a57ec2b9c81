using Velletec.Deployment.Operational.Api.Configuration.Models;

namespace Velletec.Deployment.Operational.Api.Configuration;

/// <summary>
/// Deletes the cached configurations of one domain, or of all domains when no domain is given.
/// </summary>
public interface IDeleteCachedConfigurationsCommand
{
    Task<OperationResult> ExecuteAsync(String? domainId = null, CancellationToken cancellationToken = default);
}
