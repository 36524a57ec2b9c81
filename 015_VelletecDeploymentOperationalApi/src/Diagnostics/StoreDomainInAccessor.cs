/*
 * Before running the inner diagnostics query for a specific domain, loads that domain from the
 * configuration manager and stores it in the domain accessor, so code running later in the same
 * call can read it. When no accessor is supplied, NullConfigurationDomainAccessor.Instance is used
 * instead.
 */
using Velletec.Deployment.Operational.Api.Diagnostics.Models;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.Deployment.Operational.Api.Diagnostics;

internal class StoreDomainInAccessor : GetDiagnosticsQueryDecorator
{
    private readonly IConfigurationManager _configurationManager;
    private readonly IConfigurationDomainAccessor _domainAccessor;

    public StoreDomainInAccessor(IGetDiagnosticsQuery query, IConfigurationManager configurationManager, IConfigurationDomainAccessor? domainAccessor = null)
        : base(query)
    {
        _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
        _domainAccessor = domainAccessor ?? NullConfigurationDomainAccessor.Instance;
    }

    public override async Task<DiagnosticsResult> ExecuteAsync(DiagnosticsMode mode, String? domainId = null, CancellationToken cancellationToken = default)
    {
        if (!String.IsNullOrEmpty(domainId))
        {
            // The domain is fetched before the inner query runs, so a failing fetch means the
            // inner query is never called; a null or empty id leaves the accessor untouched, and
            // the stored value is not cleared afterwards.
            _domainAccessor.Domain = await _configurationManager.GetDomainAsync(domainId);
        }

        return await base.ExecuteAsync(mode, domainId, cancellationToken);
    }
}
