/*
 * Wraps an installation command so that any exception it throws is logged and turned into a failed
 * InstallationResult instead of reaching the caller.
 */
using Velletec.Deployment.Operational.Api.Installation.Models;
using Velletec.MetaService.Client.Abstractions;
using Velletec.SysLog.Client.Abstractions;

namespace Velletec.Deployment.Operational.Api.Installation;

internal class SafePerformInstallationCommand : PerformInstallationCommandDecorator
{
    private readonly IConfigurationManager _configurationManager;
    private readonly ISysLoggerFactory _sysLoggerFactory;

    public SafePerformInstallationCommand(
        IPerformInstallationCommand command, IConfigurationManager configurationManager,
        ISysLoggerFactory sysLoggerFactory)
        : base(command)
    {
        _configurationManager = configurationManager
            ?? throw new ArgumentNullException(nameof(configurationManager));
        _sysLoggerFactory = sysLoggerFactory
            ?? throw new ArgumentNullException(nameof(sysLoggerFactory));
    }

    public override async Task<InstallationResult> ExecuteAsync(InstallationParameters parameters,
        string domainId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Awaiting inside the try catches a faulted returned task as well as a synchronous
            // throw.
            return await base.ExecuteAsync(parameters, domainId, cancellationToken);
        }
        catch (Exception exception)
        {
            // The logger is created for the application key and the requested domain, and the
            // error call returns the correlation id that goes into the result.
            string correlationId =
                _sysLoggerFactory
                    .CreateLogger(_configurationManager.ApplicationKey, domainId)
                    .LogError("Perform installation failed.", exception);
            // The caller receives a normal result whose main step, named "Unhandled exception", is
            // Failed and carries the exception message and the correlation id.
            return
                new InstallationResult(
                    new InstallationStepBuilder("Unhandled exception")
                        .WithMessage(exception.Message)
                        .WithCorrelationId(correlationId)
                        .Failed());
        }
    }
}
