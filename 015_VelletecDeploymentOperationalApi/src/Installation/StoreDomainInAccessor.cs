/*
 * Before running the wrapped installation command, loads the domain with the given id through the
 * configuration manager and assigns it to the domain accessor, so code running later in the same
 * call can read it.
 */
using Velletec.Deployment.Operational.Api.Installation.Models;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.Deployment.Operational.Api.Installation;

internal class StoreDomainInAccessor
    : PerformInstallationCommandDecorator
{
    private readonly IConfigurationManager _configurationManager;
    private readonly IConfigurationDomainAccessor _domainAccessor;
    
    public StoreDomainInAccessor(
        IPerformInstallationCommand command,
        IConfigurationManager configurationManager,
        IConfigurationDomainAccessor domainAccessor = null)
        : base(command)
    {
        _configurationManager = configurationManager;
        // With no accessor supplied, the assignment goes to the shared null accessor instance.
        _domainAccessor = domainAccessor ?? NullConfigurationDomainAccessor.Instance;
    }

    public override async Task<InstallationResult> ExecuteAsync(InstallationParameters parameters, string domainId = null,
        CancellationToken cancellationToken = default)
    {
        // A null or empty domain id leaves the accessor untouched and goes straight to the inner
        // command.
        if (!string.IsNullOrEmpty(domainId))
        {
            _domainAccessor.Domain = await _configurationManager.GetDomainAsync(domainId);
        }
        return await base.ExecuteAsync(parameters, domainId, cancellationToken);
    }
}
