using Velletec.Deployment.Operational.Api.Information.Models;

namespace Velletec.Deployment.Operational.Api.Information;

/// <summary>
/// Gets what the application reports about itself.
/// </summary>
public interface IGetApplicationInformationQuery
{
    Task<ApplicationInformation> ExecuteAsync(CancellationToken cancellationToken = default);
}
