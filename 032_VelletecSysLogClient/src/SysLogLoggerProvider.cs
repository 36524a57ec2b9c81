/*
 * Adapts Microsoft.Extensions.Logging to syslog loggers. CreateLogger caches one SysLogLogger per
 * category, and each SysLogLogger creates its ISysLogger on first use. IsEnabled and Log map the
 * LogLevel to a SysLogLevel and drop any level that has no match. Both set an async-local flag
 * around their work, so any logging raised while writing is dropped. Each entry gets a context
 * built from the event ID and, depending on the options, the state values and the scopes of the
 * provider passed to SetScopeProvider.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Velletec.SysLog.Client.Abstractions;
using Velletec.SysLog.Client.Options;

namespace Velletec.SysLog.Client;

/// <summary>
/// The <see cref="ILoggerProvider"/> that AddSysLog registers: each category becomes a syslog
/// source, and <see cref="ILogger"/> calls become entries of <see cref="ISysLoggerFactory"/>
/// loggers. The factory is resolved on first use, as its dependencies may themselves need logging.
/// </summary>
internal class SysLogLoggerProvider : ILoggerProvider, ISupportExternalScope
{
    /// <summary>
    /// The key under which structured state carries the message template; CreateContext stores its
    /// value under ContextKeys.MessageTemplate instead.
    /// </summary>
    private const string OriginalFormatKey = "{OriginalFormat}";

    /// <summary>
    /// Set while an entry is being written, so that logging done by the writing itself (on the
    /// same flow) is not fed back into the logger.
    /// </summary>
    private static readonly AsyncLocal<bool> Writing = new();

    /// <summary>
    /// Keys compare ordinally; a null category is stored as the empty string, so null and "" share
    /// one logger.
    /// </summary>
    private readonly ConcurrentDictionary<string, SysLogLogger> _loggers = new(StringComparer.Ordinal);
    private readonly IOptions<SysLogLoggerOptions> _options;
    private readonly Lazy<ISysLoggerFactory> _sysLoggerFactory;
    /// <summary>
    /// Stays null until SetScopeProvider is called; until then BeginScope returns null and no
    /// scopes reach the context.
    /// </summary>
    private IExternalScopeProvider? _scopeProvider;

    public SysLogLoggerProvider(IServiceProvider serviceProvider, IOptions<SysLogLoggerOptions> options)
    {
        if (serviceProvider == null) throw new ArgumentNullException(nameof(serviceProvider));

        _options = options ?? throw new ArgumentNullException(nameof(options));
        // The method group defers GetRequiredService until Value is first read, so a missing
        // registration throws at that first use rather than here.
        _sysLoggerFactory = new Lazy<ISysLoggerFactory>(serviceProvider.GetRequiredService<ISysLoggerFactory>);
    }

    public ILogger CreateLogger(string categoryName)
        => _loggers.GetOrAdd(categoryName ?? string.Empty, name => new SysLogLogger(name, this));

    public void SetScopeProvider(IExternalScopeProvider scopeProvider) => _scopeProvider = scopeProvider;

    public void Dispose()
    {
    }

    /// <summary>
    /// Trace and Debug both map to Debug. None and any other value give null, which IsEnabled and
    /// Log treat as disabled.
    /// </summary>
    private static SysLogLevel? ToSysLogLevel(LogLevel logLevel) => logLevel switch
    {
        LogLevel.Trace => SysLogLevel.Debug,
        LogLevel.Debug => SysLogLevel.Debug,
        LogLevel.Information => SysLogLevel.Information,
        LogLevel.Warning => SysLogLevel.Warning,
        LogLevel.Error => SysLogLevel.Error,
        LogLevel.Critical => SysLogLevel.Critical,
        _ => null
    };

    private sealed class SysLogLogger : ILogger
    {
        private readonly string _categoryName;
        private readonly SysLogLoggerProvider _provider;
        private ISysLogger? _sysLogger;

        public SysLogLogger(string categoryName, SysLogLoggerProvider provider)
        {
            _categoryName = categoryName;
            _provider = provider;
        }

        /// <summary>
        /// Created from the category on first access and then reused by this logger.
        /// </summary>
        private ISysLogger SysLogger
            => _sysLogger ??= _provider._sysLoggerFactory.Value.CreateLogger(null, _categoryName, null);

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull
            => _provider._scopeProvider?.Push(state);

        public bool IsEnabled(LogLevel logLevel)
        {
            // While an entry is being written on this async flow, any logger reached by that
            // writing reports itself disabled instead of recursing.
            if (Writing.Value) return false;

            // The flag is set here too because the first SysLogger access may build the factory,
            // and its own logging must not come back in.
            Writing.Value = true;
            try
            {
                return ToSysLogLevel(logLevel) is { } level && SysLogger.IsEnabled(level);
            }
            finally
            {
                Writing.Value = false;
            }
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            // Reentrant calls and unmapped levels return before the flag is set, so the finally
            // never clears a flag that an outer call set.
            if (Writing.Value || ToSysLogLevel(logLevel) is not { } level) return;

            Writing.Value = true;
            try
            {
                // Checked again because callers may log without asking IsEnabled first; the
                // formatter runs only once this check passes.
                if (!SysLogger.IsEnabled(level)) return;

                var message = formatter?.Invoke(state, exception);
                SysLogger.Log(level, message, exception, CreateContext(eventId, state));
            }
            finally
            {
                Writing.Value = false;
            }
        }

        private SysLoggerContext CreateContext<TState>(EventId eventId, TState state)
        {
            var options = _provider._options.Value;
            var context = new SysLoggerContext();

            // Id 0 is the default EventId, so it adds no entry.
            if (eventId.Id != 0)
            {
                context[ContextKeys.EventId] = eventId.Id.ToString();
            }

            if (options.IncludeState && state is not null)
            {
                if (state is IEnumerable<KeyValuePair<string, object?>> values)
                {
                    // Structured state: the template goes under its own key, each named value
                    // under its name.
                    foreach (var (key, value) in values)
                    {
                        // For the template "User {Id} left" with Id 42, the template goes under
                        // MessageTemplate and "Id" gets "42". A null value becomes an empty
                        // string, and a repeated key overwrites the earlier one.
                        context[key == OriginalFormatKey ? ContextKeys.MessageTemplate : key] = value?.ToString() ?? string.Empty;
                    }
                }
                else
                {
                    context[ContextKeys.State] = state.ToString() ?? string.Empty;
                }
            }

            if (options.IncludeScopes && _provider._scopeProvider is { } scopeProvider)
            {
                var scopes = new List<string>();
                // The list is passed as state and collects each scope's text in the order
                // ForEachScope visits them.
                scopeProvider.ForEachScope((scope, list) => list.Add(scope?.ToString() ?? string.Empty), scopes);

                if (options.CompactScopeFormat)
                {
                    // Outermost first, in one entry: "a => b".
                    if (scopes.Count > 0) context[ContextKeys.Scope] = string.Join(" => ", scopes);
                }
                else
                {
                    // Scopes "a" and "b" become two entries, Scope with suffix [0] holding "a" and
                    // Scope with suffix [1] holding "b".
                    foreach (var (scope, index) in scopes.Select((x, i) => (x, i)))
                    {
                        context[$"{ContextKeys.Scope}[{index}]"] = scope;
                    }
                }
            }

            return context;
        }
    }
}
