/*
 * Typed logger that uses T's full name as the source. Every call asks the domain-id provider and
 * the factory for a fresh builder, so IsEnabled and Log each build a new SysLogger. A domain id is
 * passed only when the provider yields one.
 */
using System;
using System.Collections.Generic;
using Velletec.MetaService.Client.Abstractions;
using Velletec.SysLog.Client.Abstractions;

namespace Velletec.SysLog.Client;

internal class SysLogger<T> : ISysLogger<T>
{
    private readonly IConfigurationDomainIdProvider _domainIdProvider;
    private readonly ISysLoggerFactory _sysLoggerFactory;

    public SysLogger(ISysLoggerFactory sysLoggerFactory, IConfigurationDomainIdProvider? domainIdProvider = null)
    {
        _sysLoggerFactory = sysLoggerFactory ?? throw new ArgumentNullException(nameof(sysLoggerFactory));
        _domainIdProvider = domainIdProvider ?? NullConfigurationDomainIdProvider.Instance;
    }

    public ISysLoggerBuilder BuildUpon()
        => CreateSysLoggerBuilder();

    public bool IsEnabled(SysLogLevel logLevel)
        => CreateSysLoggerBuilder().Build()
            .IsEnabled(logLevel);

    public string Log(
        SysLogLevel logLevel,
        string? message,
        Exception? exception,
        IEnumerable<KeyValuePair<string, string>>? context = null
    )
        => CreateSysLoggerBuilder().Build()
            .Log(logLevel, message, exception, context);

    /// <summary>
    /// When TryGet fails, the factory overload without a domain id is used.
    /// </summary>
    private ISysLoggerBuilder CreateSysLoggerBuilder()
        => _domainIdProvider.TryGet(out string? domainId)
            ? _sysLoggerFactory.CreateLoggerBuilder(GetSourceName(), domainId)
            : _sysLoggerFactory.CreateLoggerBuilder(GetSourceName());

    private static string GetSourceName()
        => typeof(T).FullName!;
}
