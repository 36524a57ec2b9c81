/*
 * Runs the wrapped installation command and, when its main step has failed, writes one error log
 * entry for the first failed child step that has no correlation id yet. It then stores the
 * returned id on that step, so a caller can match the result to the log entry.
 */
using Velletec.Deployment.Operational.Api.Installation.Models;
using Velletec.MetaService.Client.Abstractions;
using Velletec.SysLog.Client.Abstractions;

namespace Velletec.Deployment.Operational.Api.Installation;

internal class LogFailedInstallationStep : PerformInstallationCommandDecorator
{
    private readonly IConfigurationManager _configurationManager;
    private readonly ISysLoggerFactory _sysLoggerFactory;

    public LogFailedInstallationStep(
        IPerformInstallationCommand command, IConfigurationManager configurationManager,
        ISysLoggerFactory sysLoggerFactory)
        : base(command)
    {
        _configurationManager = configurationManager
            ?? throw new ArgumentNullException(nameof(configurationManager));
        _sysLoggerFactory = sysLoggerFactory
            ?? throw new ArgumentNullException(nameof(sysLoggerFactory));
    }

    public override async Task<InstallationResult> ExecuteAsync(InstallationParameters parameters, string domainId = null,
        CancellationToken cancellationToken = default)
    {
        InstallationResult result = await base.ExecuteAsync(parameters, domainId, cancellationToken);
        // Any main state other than Failed returns the result unchanged, without logging.
        if (result.MainStep.State != InstallationState.Failed)
        {
            return result;
        }

        // Only direct children of the main step are searched, and steps that already carry a
        // correlation id are skipped, so each step gets at most one id from here.
        InstallationStep step =
            result.MainStep.Steps.FirstOrDefault(step =>
                step.State == InstallationState.Failed
                && string.IsNullOrEmpty(step.CorrelationId));
        if (step == null)
        {
            return result;
        }
        
        // The step name, message and duration go into the log context; "c" is the constant
        // TimeSpan format, for example 00:01:30.5000000.
        string correlationId = _sysLoggerFactory
            .CreateLoggerBuilder(_configurationManager.ApplicationKey, domainId)
            .AddContext("StepName", step.Name)
            .AddContext("StepMessage", step.Message)
            .AddContext("StepTotalTime", step.TotalTime.ToString("c"))
            .Build()
            .LogError("Perform installation failed.");
        step.CorrelationId = correlationId;

        return result;
    }
}
