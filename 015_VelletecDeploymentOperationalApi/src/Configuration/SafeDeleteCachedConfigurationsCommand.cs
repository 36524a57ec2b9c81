/*
 * Wraps another delete-cached-configurations command so that any exception it raises becomes a
 * failed OperationResult carrying the exception message, instead of propagating to the caller.
 * Each failure is logged as a warning through a logger created for the configuration manager's
 * application key and the requested domain id, which may be null.
 */
using Velletec.Deployment.Operational.Api.Configuration.Models;
using Velletec.MetaService.Client.Abstractions;
using Velletec.SysLog.Client.Abstractions;

namespace Velletec.Deployment.Operational.Api.Configuration;

internal class SafeDeleteCachedConfigurationsCommand : DeleteCachedConfigurationsCommandDecorator
{
    private readonly IConfigurationManager _configurationManager;
    private readonly ISysLoggerFactory _sysLoggerFactory;

    public SafeDeleteCachedConfigurationsCommand(IDeleteCachedConfigurationsCommand command, IConfigurationManager configurationManager, ISysLoggerFactory sysLoggerFactory)
        : base(command)
    {
        _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
        _sysLoggerFactory = sysLoggerFactory ?? throw new ArgumentNullException(nameof(sysLoggerFactory));
    }

    public override async Task<OperationResult> ExecuteAsync(String? domainId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            // Awaiting inside the try lets the catch handle both exceptions thrown before a task
            // is returned, as the default command does, and faults of the returned task.
            return await base.ExecuteAsync(domainId, cancellationToken);
        }
        catch (Exception exception)
        {
            _sysLoggerFactory
                .CreateLogger(_configurationManager.ApplicationKey, domainId)
                .LogWarning("Delete cached configurations failed.", exception);

            // Catching Exception also takes OperationCanceledException, so a cancelled request is
            // reported as a failure result too.
            return new OperationResult(false, exception.Message);
        }
    }
}
