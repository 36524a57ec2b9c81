/*
 * Creates SysLogger and SysLoggerBuilder instances that share one injected target, options and
 * domain-id provider. They differ only in the facility, source and domain id passed to each call.
 * Created loggers and builders start with an empty context, since null is passed for it.
 */
using System;
using Microsoft.Extensions.Options;
using Velletec.MetaService.Client.Abstractions;
using Velletec.SysLog.Client.Abstractions;
using Velletec.SysLog.Client.Options;
using Velletec.SysLog.Client.Targets;

namespace Velletec.SysLog.Client;

internal class SysLoggerFactory : ISysLoggerFactory
{
    private readonly IConfigurationDomainIdProvider _domainIdProvider;
    private readonly ISysLoggerTarget _loggerTarget;
    private readonly IOptions<SysLogClientOptions> _options;

    public SysLoggerFactory(
        ISysLoggerTarget loggerTarget,
        IOptions<SysLogClientOptions> options,
        IConfigurationDomainIdProvider? domainIdProvider = null
    )
    {
        _loggerTarget = loggerTarget ?? throw new ArgumentNullException(nameof(loggerTarget));
        // Only the options wrapper is checked here. A null Value surfaces when SysLogger is
        // constructed.
        _options = options ?? throw new ArgumentNullException(nameof(options));
        // Without a domain-id provider, the shared null provider supplies domain-id defaults to
        // every logger created here.
        _domainIdProvider = domainIdProvider ?? NullConfigurationDomainIdProvider.Instance;
    }

    public ISysLogger CreateLogger(SysLogFacility? facility, string? source, string? domainId)
        => new SysLogger(_loggerTarget, _options, _domainIdProvider, facility, source, domainId, null);

    public ISysLoggerBuilder CreateLoggerBuilder(SysLogFacility? facility, string? source, string? domainId)
        => new SysLoggerBuilder(_loggerTarget, _options, _domainIdProvider, facility, source, domainId, null);
}
