/*
 * Runs ASP.NET Core health checks filtered by diagnostics mode and turns the HealthReport into a
 * DiagnosticsResult with one step per report entry. The set of mode tags is read once by
 * reflection from the public string constants of HealthCheckTags. A registration runs when it
 * carries none of those tags, or when it carries the tag chosen for the requested mode. The
 * domainId argument is not used here. Each entry's data, description, tags, timing, status and
 * exception chain are copied into its step.
 */
using System.Reflection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Velletec.Deployment.Operational.Api.Diagnostics.Models;
using Velletec.Deployment.Operational.HealthChecks;

namespace Velletec.Deployment.Operational.Api.Diagnostics;

public class HealthCheckGetDiagnosticsQuery : IGetDiagnosticsQuery
{
    /// <summary>
    /// Only const string fields qualify, so adding a public string constant to HealthCheckTags
    /// makes it one of the filtering tags.
    /// </summary>
    private static readonly IReadOnlyList<String> RelevantTags =
        typeof(HealthCheckTags)
            .GetFields(BindingFlags.Static | BindingFlags.Public)
            .Where(fi => fi.IsLiteral && !fi.IsInitOnly && fi.FieldType == typeof(String))
            .Select(x => (String) x.GetRawConstantValue())
            .ToList();

    private readonly HealthCheckService _healthCheckService;

    public HealthCheckGetDiagnosticsQuery(HealthCheckService healthCheckService)
    {
        _healthCheckService = healthCheckService ?? throw new ArgumentNullException();
    }

    public virtual async Task<DiagnosticsResult> ExecuteAsync(DiagnosticsMode mode, String? domainId = null, CancellationToken cancellationToken = default)
    {
        var healthCheckPredicate = CreateHealthCheckPredicate(mode);
        var report = await _healthCheckService.CheckHealthAsync(healthCheckPredicate, cancellationToken);
        return ToDiagnosticsResult(report);
    }

    /// <summary>
    /// A check whose tags contain no HealthCheckTags value runs in every mode; otherwise it runs
    /// only if it has the ToTag value. Example: with Application the tag is "application", so a
    /// check tagged only with some other HealthCheckTags value is skipped.
    /// </summary>
    protected virtual Func<HealthCheckRegistration, Boolean> CreateHealthCheckPredicate(DiagnosticsMode mode)
    {
        var tag = ToTag(mode);

        Boolean HealthCheckPredicate(HealthCheckRegistration healthCheck)
        {
            return
                !healthCheck.Tags.Overlaps(RelevantTags) ||
                healthCheck.Tags.Contains(tag);
        }

        return HealthCheckPredicate;
    }

    protected virtual DiagnosticsResult ToDiagnosticsResult(HealthReport report)
    {
        // One local time is read for the whole report, and each step is stamped with it minus the
        // entry's duration, e.g. a 2-second check gets a stamp 2 seconds before that time.
        var now = DateTime.Now;
        var resultBuilder = new DiagnosticsResultBuilder(Array.Empty<DiagnosticsStep>());

        foreach (var (label, healthReportEntry) in report.Entries)
        {
            var stepBuilder =
                new DiagnosticsStepBuilder(label, Array.Empty<String>())
                    .AddMessages(healthReportEntry.Data.Select(kvp => $"{kvp.Key}: {kvp.Value}"))
                    .WithDescription(healthReportEntry.Description)
                    .WithHint(String.Join(",", healthReportEntry.Tags))
                    .WithTimeStamp(now - healthReportEntry.Duration)
                    .Succeeded(healthReportEntry.Status == HealthStatus.Healthy);

            // Exception messages are appended after the entry's data messages.
            if (healthReportEntry.Exception != null)
            {
                stepBuilder.AddMessages(ToMessages(healthReportEntry.Exception));
            }

            resultBuilder.AddStep(stepBuilder);
        }

        return resultBuilder.Build();
    }

    protected virtual IEnumerable<String> ToMessages(Exception exception)
    {
        var messages = new List<String>
        {
            "Unhandled exception"
        };

        // Walks the inner-exception chain outermost first; an exception wrapping one inner
        // exception yields three messages: the fixed heading, then both messages.
        while (exception != null)
        {
            messages.Add(exception.Message);

            exception = exception.InnerException!;
        }

        return messages;
    }

    /// <summary>
    /// Any mode not listed maps to "ping".
    /// </summary>
    protected virtual String ToTag(DiagnosticsMode mode)
    {
        return
            mode switch
            {
                DiagnosticsMode.Ping => "ping",
                DiagnosticsMode.Infrastructure => "infrastructure",
                DiagnosticsMode.Application => "application",
                DiagnosticsMode.EndToEnd => "end-to-end",
                _ => "ping"
            };
    }
}
