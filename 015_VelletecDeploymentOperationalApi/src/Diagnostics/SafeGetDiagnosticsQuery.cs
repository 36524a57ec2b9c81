/*
 * Catches any exception from the inner diagnostics query, logs it as a warning for the application
 * key and domain, and returns a result holding one failed step instead of throwing. The step's
 * title names the domain when one is given and also serves as the log message. Its messages list a
 * fixed heading followed by the message of each exception in the inner-exception chain.
 */
using Velletec.Deployment.Operational.Api.Diagnostics.Models;
using Velletec.MetaService.Client.Abstractions;
using Velletec.SysLog.Client.Abstractions;

namespace Velletec.Deployment.Operational.Api.Diagnostics;

internal class SafeGetDiagnosticsQuery : GetDiagnosticsQueryDecorator
{
    private readonly IConfigurationManager _configurationManager;
    private readonly ISysLoggerFactory _sysLoggerFactory;

    public SafeGetDiagnosticsQuery(IGetDiagnosticsQuery query, IConfigurationManager configurationManager, ISysLoggerFactory sysLoggerFactory)
        : base(query)
    {
        _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
        _sysLoggerFactory = sysLoggerFactory ?? throw new ArgumentNullException(nameof(sysLoggerFactory));
    }

    public override async Task<DiagnosticsResult> ExecuteAsync(DiagnosticsMode mode, String? domainId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            // Awaiting inside the try covers both synchronous throws and faulted tasks, including
            // cancellation.
            return await base.ExecuteAsync(mode, domainId, cancellationToken);
        }
        catch (Exception exception)
        {
            var summary = String.IsNullOrEmpty(domainId) ? "Get diagnostics failed." : $"Get diagnostics for domain {domainId} failed.";

            _sysLoggerFactory
                .CreateLogger(_configurationManager.ApplicationKey, domainId)
                .LogWarning(summary, exception);

            var stepBuilder =
                new DiagnosticsStepBuilder(summary, Array.Empty<String>())
                    .Failed();

            stepBuilder.AddMessage("Unhandled exception");

            // Example: an exception with one inner exception adds two messages after the heading,
            // outer message first.
            while (exception != null)
            {
                stepBuilder.AddMessage(exception.Message);

                exception = exception.InnerException!;
            }

            // The result holds only this one step; nothing from the failed inner query is kept.
            return new DiagnosticsResult(stepBuilder);
        }
    }
}
