/*
 * Writes log entries to an ISysLoggerTarget for a fixed facility, source, domain id and context.
 * An unset facility, and a blank source or domain id, fall back on every call to defaults from the
 * options providers or the domain-id provider. Log checks the level and builds one item. Its
 * context merges the default context, the logger's own context and the per-call context, with
 * later entries winning. Log writes the item synchronously and returns its correlation id.
 * BuildUpon passes the same settings to a SysLoggerBuilder to derive a logger with extra context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Options;
using Velletec.MetaService.Client.Abstractions;
using Velletec.SysLog.Client.Abstractions;
using Velletec.SysLog.Client.Options;
using Velletec.SysLog.Client.Targets;

namespace Velletec.SysLog.Client;

internal class SysLogger : ISysLogger
{
    private readonly IConfigurationDomainIdProvider _domainIdProvider;
    private readonly IOptions<SysLogClientOptions> _options;

    public SysLogger(
        ISysLoggerTarget loggerTarget,
        IOptions<SysLogClientOptions> options,
        IConfigurationDomainIdProvider? domainIdProvider = null,
        SysLogFacility? facility = null,
        string? source = null,
        string? domainId = null,
        SysLoggerContext? context = null
    )
    {
        LoggerTarget = loggerTarget ?? throw new ArgumentNullException(nameof(loggerTarget));
        // Reading Value here makes a null options object or a null Value fail at construction.
        if (options?.Value == null) throw new ArgumentNullException(nameof(options));

        _options = options;
        // Without a domain-id provider, the shared null provider is used, and DefaultDomainId
        // comes from its GetOrSystem.
        _domainIdProvider = domainIdProvider ?? NullConfigurationDomainIdProvider.Instance;

        Facility = facility;
        Source = source;
        DomainId = domainId;

        // Copies the given context into a new case-insensitive dictionary, so later changes to the
        // caller's collection do not affect this logger.
        Context = new SysLoggerContext(context);
    }

    /// <summary>
    /// Calls the provider on every access, so each item reads the current key.
    /// </summary>
    private string ApplicationKey => Options.ApplicationKeyProvider.Get();
    private SysLogClientOptions Options => _options.Value;
    private ISysLoggerTarget LoggerTarget { get; }

    private SysLogFacility? Facility { get; }
    private SysLogFacility DefaultFacility => Options.DefaultFacilityProvider.Get();

    private string? Source { get; }
    private string DefaultSource => Options.DefaultSourceProvider.Get();

    private string? DomainId { get; }
    private string DefaultDomainId => _domainIdProvider.GetOrSystem();

    private SysLoggerContext Context { get; }
    /// <summary>
    /// Built anew on each access, so every item starts from a fresh copy of the default context.
    /// </summary>
    private SysLoggerContext DefaultContext => new SysLoggerContext(Options.DefaultContextProvider.Get());

    public ISysLoggerBuilder BuildUpon()
        => new SysLoggerBuilder(LoggerTarget, _options, _domainIdProvider, Facility, Source, DomainId, Context);

    public bool IsEnabled(SysLogLevel logLevel)
        => LoggerTarget.IsEnabled(logLevel);

    public string Log(
        SysLogLevel logLevel,
        string? message,
        Exception? exception,
        IEnumerable<KeyValuePair<string, string>>? context = null
    )
    {
        // A disabled level skips item creation and returns CorrelationId.Empty instead of a new
        // id.
        if (!IsEnabled(logLevel)) return CorrelationId.Empty;

        ISysLoggerItem loggerItem = CreateSysLoggerItem(logLevel, message, exception, context);
        // Blocks on the asynchronous write with no cancellation. Log returns only after the target
        // finishes, and an exception from the target propagates to the caller.
        LoggerTarget.WriteAsync(new[] { loggerItem }, default(CancellationToken)).GetAwaiter().GetResult();

        return loggerItem.CorrelationId;
    }

    private ISysLoggerItem CreateSysLoggerItem(
        SysLogLevel logLevel,
        string? message,
        Exception? exception,
        IEnumerable<KeyValuePair<string, string>>? context = null
    )
    {
        // Facility falls back only when null. Source and domain id also fall back when empty or
        // whitespace.
        SysLogFacility facility = Facility ?? DefaultFacility;
        string source = string.IsNullOrWhiteSpace(Source) ? DefaultSource : Source;
        string domainId = string.IsNullOrWhiteSpace(DomainId) ? DefaultDomainId : DomainId;

        // Each Union copies before merging, so later sources override earlier ones ignoring case.
        // For example, default {a:1}, logger {A:2} and call {a:3} give one key "a" with value 3.
        return new SysLoggerItem(facility, ApplicationKey, source, domainId, logLevel, message, exception, DefaultContext.Union(Context)
            .Union(context));
    }
}
