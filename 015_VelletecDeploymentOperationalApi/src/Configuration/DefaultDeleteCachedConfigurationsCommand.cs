/*
 * Clears cached configuration through the injected configuration manager, either for every domain
 * or for one domain, and reports success as an already-completed task. ExecuteAsync is not async,
 * so an exception from Reset is thrown directly to the caller rather than being stored in the
 * returned task.
 */
using Velletec.Deployment.Operational.Api.Configuration.Models;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.Deployment.Operational.Api.Configuration;

public class DefaultDeleteCachedConfigurationsCommand : IDeleteCachedConfigurationsCommand
{
    protected readonly IConfigurationManager ConfigurationManager;

    public DefaultDeleteCachedConfigurationsCommand(IConfigurationManager configurationManager)
    {
        ConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
    }

    public virtual Task<OperationResult> ExecuteAsync(String? domainId = null, CancellationToken cancellationToken = default)
    {
        // A null domain id and an empty one both select the reset of every domain.
        if (String.IsNullOrEmpty(domainId))
        {
            ConfigurationManager.Reset();
        }
        else
        {
            ConfigurationManager.Reset(domainId);
        }

        return Task.FromResult(OperationResult.Success);
    }
}
