/*
 * Holds the settings of a logger together with a mutable context and turns them into a SysLogger.
 * AddContext changes the context in place and returns the same builder for chaining. Build hands
 * over the current context, which the new logger copies, so later AddContext calls leave loggers
 * already built unchanged.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Options;
using Velletec.MetaService.Client.Abstractions;
using Velletec.SysLog.Client.Abstractions;
using Velletec.SysLog.Client.Options;
using Velletec.SysLog.Client.Targets;

namespace Velletec.SysLog.Client;

internal class SysLoggerBuilder : ISysLoggerBuilder
{
    public SysLoggerBuilder(
        ISysLoggerTarget loggerTarget,
        IOptions<SysLogClientOptions> options,
        IConfigurationDomainIdProvider domainIdProvider,
        SysLogFacility? facility,
        string? source,
        string? domainId,
        IEnumerable<KeyValuePair<string, string>>? context = null
    )
    {
        LoggerTarget = loggerTarget;

        Options = options;
        DomainIdProvider = domainIdProvider;

        Facility = facility;
        Source = source;
        DomainId = domainId;

        Context = new SysLoggerContext(context);
    }

    private ISysLoggerTarget LoggerTarget { get; }
    private IOptions<SysLogClientOptions> Options { get; }
    private IConfigurationDomainIdProvider DomainIdProvider { get; }

    private SysLogFacility? Facility { get; }
    private string? Source { get; }
    private string? DomainId { get; }

    private SysLoggerContext Context { get; }

    public ISysLoggerBuilder AddContext(string key, string value)
    {
        // Indexer assignment overwrites an existing key, matched ignoring case. Adding "Id" after
        // "id" replaces the value and does not throw.
        Context[key] = value;
        return this;
    }

    public ISysLogger Build()
        => new SysLogger(LoggerTarget, Options, DomainIdProvider, Facility, Source, DomainId, Context);
}
