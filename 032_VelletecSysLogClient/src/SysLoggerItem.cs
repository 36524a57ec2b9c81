/*
 * An immutable log entry. The constructor maps null text to empty and trims the identifiers. It
 * stamps local time and the machine name, and cleans the context by dropping blank keys and
 * trimming keys and values. It then takes the correlation id from the cleaned context's
 * CorrelationId key, or creates a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velletec.SysLog.Client.Abstractions;

namespace Velletec.SysLog.Client;

internal class SysLoggerItem : ISysLoggerItem
{
    private readonly SysLoggerContext _context;

    internal SysLoggerItem(
        SysLogFacility facility,
        string? applicationKey,
        string? source,
        string? domainId,
        SysLogLevel logLevel,
        string? message,
        Exception? exception,
        IEnumerable<KeyValuePair<string, string>>? context = null
    )
    {
        Facility = facility;
        // Identifiers are trimmed, but Message is kept as given, with only null mapped to empty.
        ApplicationKey = (applicationKey ?? string.Empty).Trim();
        Source = (source ?? string.Empty).Trim();
        DomainId = (domainId ?? string.Empty).Trim();
        LogLevel = logLevel;
        Message = message ?? string.Empty;
        Exception = exception;
        // Local time, not UTC.
        LogTime = DateTime.Now;
        HostName = Environment.MachineName;
        _context = CreateValidContext(context);
        // Must run after the context cleanup. The lookup then sees trimmed, case-insensitive keys,
        // so a key " correlationid " is found.
        CorrelationId = GetOrCreateNewCorrelationId(_context);
    }

    public SysLogFacility Facility { get; }
    public string ApplicationKey { get; }
    public string Source { get; }
    public string DomainId { get; }
    public SysLogLevel LogLevel { get; }
    public string Message { get; }
    public Exception? Exception { get; }
    public DateTime LogTime { get; }
    public string HostName { get; }
    public IReadOnlyDictionary<string, string> Context => _context;
    public string CorrelationId { get; }

    private static SysLoggerContext CreateValidContext(IEnumerable<KeyValuePair<string, string>>? context = null)
    {
        // ToList takes one snapshot of the input, so a lazy sequence is enumerated once here.
        context = (context ?? Enumerable.Empty<KeyValuePair<string, string>>()).ToList();
        // Blank or null keys are dropped. Keys are trimmed afterwards, so " a" and "a" collapse,
        // also with differing case; the later value wins.
        context = context.Where(HasValidKey).Select(TrimKeyAndValue);

        return new SysLoggerContext().Union(context);
    }

    private static string GetOrCreateNewCorrelationId(SysLoggerContext? context = null)
    {
        string? correlationId = null;
        context?.TryGetValue("CorrelationId", out correlationId);

        // A whitespace value was already trimmed to empty, so it is replaced by a new id just like
        // a missing one.
        if (string.IsNullOrEmpty(correlationId)) correlationId = Abstractions.CorrelationId.NewCorrelationId();

        return correlationId;
    }

    private static bool HasValidKey(KeyValuePair<string, string> kvp)
        => !string.IsNullOrWhiteSpace(kvp.Key);

    private static KeyValuePair<string, string> TrimKeyAndValue(KeyValuePair<string, string> kvp)
        => KeyValuePair.Create((kvp.Key ?? string.Empty).Trim(), (kvp.Value ?? string.Empty).Trim());
}
